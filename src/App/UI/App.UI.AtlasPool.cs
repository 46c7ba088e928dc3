/*
 * Caches UIAtlas assets from Resources by path; Get loads a path on first use and returns the
 * stored atlas after that.
 */
namespace App.UI
{
    using System.Collections.Generic;
    using UnityEngine;

    public class AtlasPool : Dictionary<string, UIAtlas>
    {
        public AtlasPool () : base()
        {
        }

        public void Add(string path)
        {
            // Only the first request for a path loads it, so a load that yields no atlas stores
            // null and returns that null from then on.
            if(!ContainsKey(path))
            {
                UIAtlas atlas = Resources.Load(path, typeof(UIAtlas)) as UIAtlas;
                base.Add(path, atlas);
            }

        }

        public UIAtlas Get(string path)
        {
            this.Add(path);
            return this[path];
        }
    }
}
