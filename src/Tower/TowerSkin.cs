/*
 * Base asset for a tower's look: subclasses supply block prefabs by type and height, and this
 * class picks block colours by height.
 */
using System;

using Enums;
using Utils;

using UnityEngine;

namespace Tower
{
    [Serializable]
    public abstract class TowerSkin : ScriptableObject
    {
        [Tooltip("Цвета, в которые нужно окрашивать блоки")]
        public Color[] Colors;
        [Tooltip("Префаб эффекта при 'отлично'")]
        public GameObject EffectPrefab;
        public Vector3 EffectRotation;

        public Color GetColor(int height)
        {
            if (Colors.Length == 0)
            {
                return Color.white;
            }
            
            if (Colors.Length == 1)
            {
                return Colors[0];
            }

            // Colours change every ColorStep blocks and blend toward the next, wrapping around:
            // ColorStep 5 with three colours gives index 1, next 2 and blend 0.4 at height 7, and
            // at height 14 index 2 blends toward 0.
            var index = (height / ColorStep) % Colors.Length;
            var nextIndex = index == Colors.Length - 1 ? 0 : index + 1;
            var dif = (height % ColorStep) / (float)ColorStep;
            return Color.Lerp(Colors[index], Colors[nextIndex], dif);
        }

        public abstract GameObject GetBlock(BlockTypes type, int height);

        [Header("Colors")] 
        [Tooltip("Менять цвет через каждые N блоков")]
        public int ColorStep = 5;
    }
}
