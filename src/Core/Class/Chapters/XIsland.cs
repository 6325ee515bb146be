/*
 * Holds chapter definitions read from the JSON given to the constructor, or from the bundled
 * "xIsland" text when that argument is null.
 */
using System;
using UnityEngine;
using Core.Class.Chapters;

namespace Core.Class.Chapters
{
    public class XIsland
    {
        [Serializable]
        public class Data
        {            
            public ChapterDefinition[] chapters;
        }
        
        private Data _data;

        public XIsland(string json)
        {
            if (json != null)
            {
                Load(json);
            }
            else
            {
                LoadFromFile("xIsland");
            }
        }

        public bool LoadFromFile(string filename)
        {
            string text = Util.LoadBundledText(filename);
            if (text == null)
                return false;
            return Load(text);
        }

        /// <summary>
        /// Always reports success. A missing bundled file is the only case where LoadFromFile
        /// returns false.
        /// </summary>
        public bool Load(string json)
        {
            this._data = Util.JSON_Deserialize<Data>(json);
            
            return true;
        }
    }
}
