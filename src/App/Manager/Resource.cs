/*
 * Pools prefab instances by resource path. LoadResource loads a prefab once through
 * Resources.Load, wraps it in an Item that owns a pool GameObject under the given parent, and asks
 * that Item for an instance. Item reuses deactivated instances from its available list and
 * otherwise instantiates a new one. A new pooled instance gets an ObjectID holding the path, which
 * Release later uses to find the owning Item and hand the object back for reuse or destruction.
 * Audio clips are cached separately, by sound table index or by path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.Manager
{
    public class Resource
    {
        public class ObjectID : MonoBehaviour
        {
            /// <summary>
            /// Static, so one counter is shared by every ObjectID; each new component takes the
            /// next number.
            /// </summary>
            protected static long _uuid = 1;
            protected readonly long uuid;

            public ObjectID()
            {
                uuid = _uuid++;
            }

            public long UUID { get { return uuid; } }
            /// <summary>
            /// Set when the instance is first created as pooled and again each time it is reused,
            /// in the units Global.Utils.Secs returns.
            /// </summary>
            public long AccessTime { get; set;  }
            /// <summary>
            /// Holds the resource path, which Release uses as the key into prefabs.
            /// </summary>
            public string Name;
        }

        public class Item
        {
            protected string name;
            protected string postfix;
            protected GameObject prefab;
            /// <summary>
            /// Deactivated instances waiting for reuse; Free inserts at the front and Get takes
            /// from the front, so the most recently freed object is handed out first.
            /// </summary>
            protected List<GameObject> available;
            /// <summary>
            /// Instances currently handed out; non-pooled instances are never added.
            /// </summary>
            protected List<GameObject> inUse;
            /// <summary>
            /// Parent object, named after the path, that idle instances are moved under.
            /// </summary>
            protected GameObject pool;

            public Item(string name, GameObject prefab, GameObject parent)
            {
                try
                {
                    this.name = name;
                    this.prefab = prefab;

                    this.available = new List<GameObject>();
                    this.inUse = new List<GameObject>();

                    this.pool = new GameObject(name);
                    this.pool.transform.SetParent(parent.transform);

                    // Last path segment, which becomes the name of each newly instantiated object:
                    // "Effects/Hit" gives "Hit".
                    string[] temp = name.Split(new char[] { '/' });
                    postfix = temp[temp.Length - 1];
                }
                catch (Exception ex)
                {
                    // On failure the Item is logged and kept with whatever fields were set before
                    // the exception.
                    Core.Utils.AppLogger.Warn("Resource.Item. name:{0}", name);
                    Core.Utils.AppLogger.OnException(ex);                    
                }
            }

            public string Name { get { return name; } }
            public GameObject Prefab { get { return prefab; } }

            public int Count
            {
                get
                {
                    lock (this)
                    {
                        return available.Count;
                    }
                }
            }

            public GameObject Get(bool bPooled)
            {
                try
                {
                    lock (this)
                    {
                        // The same lock guards both lists, which Free also changes under this
                        // lock.
                        if (available.Count > 0)
                        {
                            try
                            {
                                GameObject obj = available[0];
                                obj.SetActive(true);
                                inUse.Add(obj);

                                ObjectID objectID = obj.GetComponent<ObjectID>();
                                if (objectID != null)
                                {
                                    objectID.AccessTime = Global.Utils.Secs();
                                }

                                available.RemoveAt(0);

                                // A reused object goes under the scene's local root when one is
                                // set, and falls back to the pool object otherwise or if
                                // reparenting throws.
                                if (Global.Manager.Scene.GoLocal != null)
                                {
                                    try
                                    {
                                        obj.transform.parent = Global.Manager.Scene.GoLocal.transform;
                                    }
                                    catch (Exception)
                                    {
                                        obj.transform.parent = pool.transform;
                                    }
                                }
                                else
                                {
                                    obj.transform.parent = pool.transform;
                                }


                                var attachment = obj.GetComponent<EFXAttachment>();

                                // Objects with an EFXAttachment are reset before reuse.
                                if (attachment != null)
                                {
                                    attachment.OnInitialize();
                                }

                                return obj;
                            }
                            catch (Exception)
                            {
                                // Drops the front entry and tries again; once available is empty
                                // the retry reaches the instantiate branch, which ends the
                                // recursion.
                                if (available.Count > 0)
                                {
                                    available.RemoveAt(0);
                                }

                                return Get(bPooled);
                            }
                        }
                        else
                        {
                            GameObject obj = UnityEngine.Object.Instantiate(prefab);
                            // Without pooling the object gets no ObjectID and is not tracked, so
                            // Release later returns false for it.
                            if (bPooled)
                            {
                                ObjectID objectID = obj.AddComponent<ObjectID>();
                                objectID.Name = name;
                                objectID.AccessTime = Global.Utils.Secs();
                                inUse.Add(obj);
                            }

                            // Only new instances are renamed here; reused ones keep the name they
                            // already have.
                            obj.name = postfix;
                            return obj;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            public void Free(GameObject po, bool bTerminated)
            {
                try
                {
                    lock (this)
                    {
                        // Removed from inUse whether the object is kept or destroyed.
                        inUse.Remove(po);

                        if (!bTerminated)
                        {
                            // Skips objects already in available, so freeing the same object twice
                            // does not list it twice.
                            if (available.IndexOf(po) < 0)
                            {
                                po.SetActive(false);
                                available.Insert(0, po);
                                po.transform.parent = pool.transform;
                            }
                        }
                        else
                        {
                            // Terminated objects are taken out of both lists and destroyed, not
                            // kept for reuse.
                            available.Remove(po);
                            UnityEngine.Object.Destroy(po);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            public void PrintInfo()
            {
            }
        }

        /// <summary>
        /// One Item per resource path, created on first load.
        /// </summary>
        protected Dictionary<string, Item> prefabs;
        protected Dictionary<int, AudioClip> audioMap = new Dictionary<int, AudioClip>();
        protected Dictionary<string, AudioClip> audioMap2 = new Dictionary<string, AudioClip>();

        public Resource()
        {
            this.prefabs = new Dictionary<string, Item>();
        }

        /// <summary>
        /// Only empties the dictionary; pool objects and instances created earlier are not
        /// destroyed here.
        /// </summary>
        public void Clear()
        {
            this.prefabs.Clear();

        }
        public GameObject LoadResource(string name, bool bPooled = true)
        {
            // Pooled world objects are parented under the scene's GoPool.
            return LoadResource(name, bPooled, Global.Manager.Scene.GoPool);
        }

        public GameObject LoadUiResource(string name, bool bPooled = true)
        {
            // UI objects are parented under the scene's UiPool.
            return LoadResource(name, bPooled, Global.Manager.Scene.UiPool);
        }

        protected GameObject LoadResource(string name, bool bPooled, GameObject parent)
        {
            // The parent only matters when the path's Item is first created; later calls reuse
            // that Item's pool even if they pass a different parent.
            lock (prefabs)
            {
                if (!prefabs.ContainsKey(name))
                {
                    GameObject prefab = (GameObject)Resources.Load(name);
                    if (prefab == null)
                    {
                        // Nothing is cached on this path, so a later call tries the load again.
                        throw new Exception(string.Format("__not_found_prefab:{0}", name));
                    }
                    prefabs[name] = new Item(name, prefab, parent);
                }

                return prefabs[name].Get(bPooled);
            }
        }

        public AudioClip LoadAudioClip(int idx)
        {
            if(!audioMap.ContainsKey(idx))
            {
                // An index missing from the sound table returns null and is not cached.
                if(Table.Manager.Inst.Reader.Sound.ContainsKey(idx) == false)
                    return null;

                TBL.Data.CSound pTable = Table.Manager.Inst.Reader.Sound[idx];

                // Whatever Resources.Load returns, null included, is cached and returned on later
                // calls without another load.
                audioMap[idx] = (AudioClip)Resources.Load(pTable.Resource);
            }
            return audioMap[idx];
        }

        public AudioClip LoadAudioClip(string name) {
            if(!audioMap2.ContainsKey(name))
            {
                // Cached by path the same way, including a null result.
                audioMap2[name] = (AudioClip)Resources.Load(name);
            }
            return audioMap2[name];
        }

        /// <summary>
        /// Returns true only when the object carries an ObjectID whose name matches a loaded Item
        /// and Free completes; any exception also gives false.
        /// </summary>
        public bool Release(GameObject go, bool bTerminated = false)
        {
            try
            {
                lock (prefabs)
                {
                    ObjectID objectID = go.GetComponent<ObjectID>();
                    if (objectID == null || objectID.Name == null)
                    {
                        return false;
                    }

                    if (!prefabs.ContainsKey(objectID.Name))
                    {
                        return false;
                    }

                    prefabs[objectID.Name].Free(go, bTerminated);
                    return true;
                }    
            }
            catch (Exception)
            {
                return false;
            }        
        }

        public void PrintInfo()
        {
            // Item.PrintInfo has an empty body, so this loop produces no output.
            foreach (KeyValuePair<string, Item> pair in prefabs)
            {
                pair.Value.PrintInfo();
            }
        }
    }
}
