// Stand-in for UnityEngine.SortingLayer: the game's sorting layers, back to front, Default with id 0.
using System;

namespace UnityEngine
{
    public struct SortingLayer
    {
        private static readonly string[] layerNames = { "BehindTavern", "EnvironmentBack", "Default", "Character", "EnvironmentFront", "UI", "TopUI" };
        private const int DefaultIndex = 2;

        /// <summary>The layer's id: 0 for Default, and a distinct number for each other layer.</summary>
        public int id { get; private set; }
        public string name { get { return IDToName(id); } }

        private static int IdAt(int index)
        {
            return index == DefaultIndex ? 0 : index + 1;
        }

        private static int IndexOf(int id)
        {
            for (int i = 0; i < layerNames.Length; i++)
            {
                if (IdAt(i) == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>The id of the named layer; 0 (Default) when no layer has that name.</summary>
        public static int NameToID(string name)
        {
            int index = Array.IndexOf(layerNames, name);
            return index < 0 ? 0 : IdAt(index);
        }

        /// <summary>The name of the layer with that id, or "" when there is none.</summary>
        public static string IDToName(int id)
        {
            int index = IndexOf(id);
            return index < 0 ? "" : layerNames[index];
        }

        public static bool IsValid(int id)
        {
            return IndexOf(id) >= 0;
        }
    }
}
