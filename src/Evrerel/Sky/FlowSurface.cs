using UnityEngine;
using Evrerel;


namespace Evrerel.Sky
{
    /// <summary>
    /// Solid surface with two cross-fading cloud layers driven by time.
    /// </summary>
    public class FlowSurface : NewSolidSurface
    {
        public float cloudsSpeed = 10.0f;

        public float cloudsIntensity = 1.0f;


        //step 5 (main proccess)
        //This function is called when the object is visible.
        //You can manipulate any parameters. 
        //Note that this function executes not every frame, but only the app is shown to users.
        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            Material m = meshRenderer.sharedMaterial;

            // A larger cloudsSpeed means a slower cycle; with the default 10, one half-cycle takes
            // 5 seconds.
            float cloudsAlpha = Mathf.Repeat(Time.time / cloudsSpeed, 0.5f);
            var animPhase = new Vector3(cloudsAlpha, cloudsAlpha + 0.5f, Mathf.PingPong((cloudsAlpha + 0.5f) * 2, 1));

            m.SetVector("_AnimPhase", animPhase);
            m.SetFloat("_CloudsIntensity", cloudsIntensity);
        }
    }
}
