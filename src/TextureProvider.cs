/*
 * Builds a mipmapped dash texture from numbered resources and caches it. A hidden singleton
 * component, created on first access, serves it.
 */
using UnityEngine;
using System.Collections.Generic;


//----------------------------------------------------------------------
public class TextureProvider : MonoBehaviour {
    private Texture2D dashTexture = null;
    
    private static TextureProvider instance;
    
    public static TextureProvider Instance()
    {
        if (instance == null || instance == null) 
        {
            GameObject go = new GameObject( "[Dispatcher]" );
            // These flags keep the created GameObject out of the hierarchy and inspector and stop
            // it from being edited.
            go.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable;
            instance = go.AddComponent<TextureProvider>();
        }
        return instance;
    }
    
    public Texture2D getDashTexture()
    {
        if(dashTexture == null)
            dashTexture = GetMipMapedTexture("Textures/Dash/dash_");
        return dashTexture;
    }
    
    /// <summary>
    /// Loads pathPrefix0, pathPrefix1 and so on until one is missing, so index 0 must exist. The
    /// last loaded texture sets the size and becomes mip 0, and earlier ones fill higher levels;
    /// with three files, dash_2 is level 0 and dash_0 is level 2. The sources are unloaded once
    /// copied.
    /// </summary>
    public Texture2D GetMipMapedTexture(string pathPrefix)
    {
        int idx = 0;
        List<Texture2D> list = new List<Texture2D>();
        Texture2D tmp;
        while (null != (tmp = Resources.Load (pathPrefix + idx) as Texture2D))
        {
            list.Add (tmp);
            ++idx;
        }
        
        
        Texture2D res = new Texture2D (list[list.Count - 1].width, list[list.Count - 1].height, TextureFormat.RGBA32, true);
        for (int i = 0; i != idx; ++i)
        {
            Color[] color = list[list.Count - i - 1].GetPixels (0);
            res.SetPixels (color, i);
        }
        res.filterMode = FilterMode.Trilinear;
        // Applying without recalculating mipmaps keeps the levels built here, and the texture
        // stays readable.
        res.Apply (false, false);
        
        foreach (var item in list)
        {
            Resources.UnloadAsset (item);
        }
        return res;
    }
}
