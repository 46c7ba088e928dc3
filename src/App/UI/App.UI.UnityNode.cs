/*
 * Wraps one Transform and gives cached access to its GameObject and to the UI, tween and sound
 * components on that same GameObject. Each property calls GetComponent on first access and keeps
 * the result in a private field. The check uses Unity's == null, so a component that is absent or
 * destroyed is looked up again on every access, and a missing one returns null.
 */
using App.Net;
using UnityEngine;

namespace App.UI
{
    public class UnityNode
    {
        /// <summary>
        /// Public and reassignable; cached fields are not reset, so after a change they still refer
        /// to the previous transform's object.
        /// </summary>
        public Transform transform;

        private GameObject _gb;
        private UILabel _lb;
        private UISprite _sp;
        private UIPopupList _uiPopupList;
        private TweenPosition _tp;
        private TweenScale _ts;
        private TweenRotation _tr;
        private EFUISoundPlay _soundPlay;
        private UIGrid _grid;

        /// <summary>
        /// A null tf makes every property throw on its first access.
        /// </summary>
        public UnityNode(Transform tf)
        {
            this.transform = tf;
        }

        public GameObject GameObject
        {
            get
            {
                if (this._gb == null)
                {
                    this._gb = this.transform.gameObject;
                }
                return this._gb;
            }
        }

        public UILabel Label
        {
            get
            {
                if(this._lb == null)
                {
                    // GetComponent searches only the GameObject this transform belongs to, not its
                    // children.
                    this._lb = this.transform.GetComponent<UILabel>();
                }
                return this._lb;
            }
        }

        public UISprite Sprite
        {
            get
            {
                if(this._sp == null)
                {
                    this._sp = this.transform.GetComponent<UISprite>();
                }
                return this._sp;
            }
        }

        public UIPopupList PopupList
        {
            get
            {
                if(this._uiPopupList == null)
                {
                    this._uiPopupList = this.transform.GetComponent<UIPopupList>();
                }
                return this._uiPopupList;
            }
        }

        public TweenPosition TweenPosition
        {
            get
            {
                if(this._tp == null)
                {
                    this._tp = this.transform.GetComponent<TweenPosition>();
                }
                return this._tp;
            }
        }

        public TweenScale TweenScale
        {
            get
            {
                if(this._ts == null)
                {
                    this._ts = this.transform.GetComponent<TweenScale>();
                }
                return this._ts;
            }
        }

        public TweenRotation TweenRotation
        {
            get
            {
                if(this._tr == null)
                {
                    this._tr = this.transform.GetComponent<TweenRotation>();
                }
                return this._tr;
            }
        }

        public EFUISoundPlay SoundPlay
        {
            get
            {
                if(this._soundPlay == null)
                {
                    this._soundPlay = this.transform.GetComponent<EFUISoundPlay>();
                }
                return this._soundPlay;
            }
        }

        public UIGrid Grid
        {
            get
            {
                if(this._grid == null)
                {
                    this._grid = this.transform.GetComponent<UIGrid>();
                }
                return this._grid;
            }
        }
    }
}
