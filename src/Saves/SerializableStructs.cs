/*
 * Plain serializable containers for building save data. SerializableVector3 holds a Vector3's
 * three floats so a position can be stored and turned back with ToVector3. The building classes
 * add a name and position, and for user buildings also the level, upgrade timing and coin state.
 */
#region USINGS

using System;
using UnityEngine;

#endregion

namespace Saves
{
    [Serializable]
    public struct SerializableVector3
    {
        public float x;        
        public float y;        
        public float z;        

        public SerializableVector3(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public SerializableVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }
        
        public static SerializableVector3 Zero
        {
            get { return new SerializableVector3(0, 0, 0); }
        }
    }
    
    [Serializable]
    public class SimpleBuildingSaveData : IBuildingSaveData
    {
        public String Name = string.Empty;
        public SerializableVector3 Position = SerializableVector3.Zero;
    }
    
    [Serializable]
    public class UserBuildingSaveData : SimpleBuildingSaveData
    {
        public int Level;
        public int UpgradeLevels = 1;
        /// <summary>
        /// Dates are kept as strings and stay empty until set.
        /// </summary>
        public string UpgradeStartDate = String.Empty;
        public string UpgradeEndDate = String.Empty;
        public bool UpgradeInProgress;
        public bool X2Speed;
        public string CoinsWaitingStartTime = String.Empty;
        public double CoinsPool;
    }
}
