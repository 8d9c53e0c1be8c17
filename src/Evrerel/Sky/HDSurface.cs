using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;


namespace Evrerel.Sky
{
    /// <summary>
    /// Swaps the owner's ordinary mesh for a HiRes.Obj6 renderer when the body fills more than half
    /// the smaller screen side.
    /// </summary>
    public class HDSurface : BaseSurface
    {
        HiRes.Obj6 _hdSurfaceImpl;

        /// <summary>
        /// Main mesh container. The source of most properities.
        /// Udefined = try to find.
        /// </summary>
        public BaseSurface owner;

        /// <summary>
        /// We reuse obj_6 and there is no real solidsurface available
        /// This is copy of solidsurface properities
        /// </summary>
        public CloudsSurface ownerCloudsSurface;

        /// <summary>
        /// We reuse obj_6 and there is no real solidsurface available
        /// This is copy of solidsurface properities
        /// </summary>
        public SolidSurface ownerSolidSurface;

        Matrix4x4 mvp_cloud = Matrix4x4.zero;

        private int _cloudsLayer = 0;

        private Color currentColor = Color.black;

        // step 1 (initialization)
        // The object initializes with reference to parent's base body. You can
        // use this function for setting up references.
        public override void Init(BaseBody bb)
        {
            base.Init(bb);

            if (owner == null)
            {
                // Falls back to the parent body's first main surface; this needs a parent
                // transform and a non-empty mainSurfaceNames.
                var prntBB = transform.parent.GetComponent<BaseBody>();
                if (prntBB != null)
                {
                    owner = prntBB.GetSurface(prntBB.mainSurfaceNames[0]);
                    ownerSolidSurface = owner as SolidSurface;
                    ownerCloudsSurface = owner as CloudsSurface;
                }
            }
        }


        protected override void UpdateTransformation()
        {
            Shader.SetGlobalMatrix("mvp1_global", mvp1);
            // The cloud matrix can only be computed after Start has created the HD object and
            // added the cloud layer.
            if (ownerCloudsSurface!=null && _hdSurfaceImpl!=null)
            {
                BaseBody.CalculateMatrix(ref mvp_cloud, solarObject, _hdSurfaceImpl.layers[_cloudsLayer].transform, Vector3D.zero);
                Shader.SetGlobalMatrix("mvp1_global_cloud", mvp_cloud);
            }
        }


        private void Start()
        {
            //add HD-component
            GameObject o = new GameObject();
            o.name = "Obj6";
            o.transform.parent = transform;
            _hdSurfaceImpl = o.AddComponent<HiRes.Obj6>();
            //init its fields(names, etc)
            int targetFPS = 4;
            int objFPS = 5;
            string sName = solarObject.name;
            // Capitalises the first letter of the object name; an empty name would throw here.
            _hdSurfaceImpl.Init(char.ToUpper(sName[0]) + sName.Substring(1), targetFPS, objFPS);//"mars"
            //it's a main surface of the planet
            List<string> layersNames = new List<string>();
            layersNames.Add("_MainTex");
            layersNames.Add("_BumpTex");
            string shaderPath = "Surface/PlanetBump";
            _hdSurfaceImpl.AddLayer(layersNames, shaderPath, @"MainSurface");

            if (ownerCloudsSurface != null)
            {
                layersNames = new List<string>() { "_CloudsTex" };
                shaderPath = "Surface/CloudsOnly";
                _cloudsLayer = _hdSurfaceImpl.AddLayer(layersNames, shaderPath, @"CloudsSurface");
            }

            _hdSurfaceImpl.hasCamera = true;
            _hdSurfaceImpl.transform.localScale = Vector3.one;
            _hdSurfaceImpl.transform.localPosition = Vector3.zero;
            gameObject.SetLayerRecursively(gameObject.layer);
            _hdSurfaceImpl.transform.localRotation = Quaternion.identity;
            _hdSurfaceImpl.ShouldRender = false;
        }

        // step 5 (main proccess)
        // This function is called when the object is visible.
        // You can manipulate any parameters. 
        // Note that this function executes not every frame, but only the app is shown to users.
        protected override void Update()
        {
            base.Update();

            
            UpdateColors(mainColor);

            // Without a solid owner a default shadow of 0.2 is used.
            _hdSurfaceImpl.SetShadow(ownerSolidSurface != null ? ownerSolidSurface.Shadow : 0.2f);

            if (ownerCloudsSurface != null)
            {
                _hdSurfaceImpl.SetColorForLayer(_cloudsLayer, ownerCloudsSurface.CloudsColor);
                _hdSurfaceImpl.SetAngleRotForLayer(ownerCloudsSurface.CloudsOffset.x * 360.0f, _cloudsLayer);
            }

            _hdSurfaceImpl.solarObjectPosition = baseBody.bodyObject.Position;
            _hdSurfaceImpl.objectTransformPosition = transform.position;
            _hdSurfaceImpl.roundingCompensation = baseBody.bodyObject.Position - transform.position;
            // Draw layer grows by one for every 512 pixels of on-screen size.
            _hdSurfaceImpl.SetCommonDrawLayer((int)(baseBody.bodyObject.PixelSize / 512.0f));

            //set pos of the light for frag.shader
            var ld = (Vector3)baseBody.bodyObject.LightDirection;
            Vector3 lightVector = transform.InverseTransformDirection(ld);
            // Packs the light direction into the 0 to 1 range, flipping x and y; for example,
            // direction (1,0,0) becomes (0, 0.5, 0.5).
            var lv = new Color(0.5f - 0.5f * lightVector.x, 0.5f - 0.5f * lightVector.y, 0.5f + 0.5f * lightVector.z, 0.5f);
            _hdSurfaceImpl.SetLightPos(lv);

            if (ownerCloudsSurface != null)
            {
                _hdSurfaceImpl.SetLightDir(_hdSurfaceImpl.layers[_cloudsLayer].transform.InverseTransformDirection(ld));
            }

            // The HD surface renders only once it is ready; until then the owner mesh stays
            // visible, so nothing disappears.
            if (baseBody.bodyObject.PixelSize > Mathf.Min(Screen.width, Screen.height) / 2 && _hdSurfaceImpl.IsReady)
            {
                owner.meshRenderer.enabled = false;
                _hdSurfaceImpl.ShouldRender = true;
            }
            else
            {
                owner.meshRenderer.enabled = true;
                _hdSurfaceImpl.ShouldRender = false;
            }
        }

        public void UpdateColors(Color c)
        {
            // The global colour is only set when it changes.
            if (currentColor != c)
            {
                currentColor = c;
                Shader.SetGlobalColor("_ColorHD", currentColor);
            }
        }

        public override bool IsReady
        {
            get { return true; }
        }

        void OnEnable()
        {
            if (_hdSurfaceImpl != null)
            {
                _hdSurfaceImpl.ShouldRender = false;
            }
        }

        void OnDisable()
        {
            // Re-enables the owner mesh so disabling this surface never leaves the planet
            // invisible.
            owner.meshRenderer.enabled = true;
        }
    }
}
