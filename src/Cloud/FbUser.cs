/*
 * Plain data record for a linked social user; prestige starts at -1, strings start empty.
 */
using UnityEngine;

namespace Cloud
{
    public class FbUser
    {
        public Sprite Avatar;
        public string NakamaId = string.Empty;
        public string FacebookId = string.Empty;
        public string Name = string.Empty;
        public float Prestige = -1.0f;
    }
}
