/*
 * Receives whitespace-separated text messages, parses a tile position and size from them and
 * passes these to ImageLoader; the loaded-texture message is ignored.
 */
using System;
using UnityEngine;

namespace Evrerel.Sky.HiRes
{

    public class HDSurfaceLoaderDispatcher : MonoBehaviour
    {

        public void LoadedTextureCallback(string msg)
        {           
            
        }

        public void ReadTextureDataCallback(string msg) {

            // The message reads "x y width height", e.g. "3 5 256 256"; each field goes through
            // Convert.ToInt16, so values outside -32768..32767 throw.
            short x = Convert.ToInt16(msg.Split()[0]);
            short y = Convert.ToInt16(msg.Split()[1]);
            int width = Convert.ToInt16(msg.Split()[2]);
            int height = Convert.ToInt16(msg.Split()[3]);
            ImageLoader.OnImageDataLoadedStatic(x,y,width,height);
             
        }
    }
}
