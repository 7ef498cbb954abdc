using IsoTools;
using Lean.Touch;
using Locations;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Tile maths of the location field: which tiles a footprint covers, whether a tile is on
    /// screen, and which tile a finger touches.
    /// </summary>
    public static class IsoHelper
    {
        /// <summary>
        /// True when a tile of the footprint (position rounded to whole tiles, size.x by size.y
        /// tiles, as Field registers it) already holds an object of the field. Tiles that no object
        /// holds never intersect, wherever they lie: Field parks unbuilt buildings far off the
        /// grid and shifts them left until they stop intersecting, so a tile off the grid must
        /// count as free. Whether a spot is on screen is IsoOnScreen's question.
        /// </summary>
        public static bool ObjectsIsIntersect(Field field, Vector3 position, Vector3 size)
        {
            float x = Mathf.Round(position.x);
            float y = Mathf.Round(position.y);

            for (int i = 0; i < size.x; i++)
            {
                for (int j = 0; j < size.y; j++)
                {
                    if (field.GetTileObject(new Vector2(x + i, y + j)) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the centre of the tile shows inside the main camera's screen. With no camera
        /// there is no screen to leave, and every tile counts as on screen.
        /// </summary>
        public static bool IsoOnScreen(IsoWorld world, Vector2 tile)
        {
            var camera = Camera.main;
            if (camera == null)
            {
                return true;
            }

            Vector2 worldPoint = world.IsoToScreen(new Vector3(tile.x + 0.5f, tile.y + 0.5f, 0f));
            Vector3 screenPoint = camera.WorldToScreenPoint(worldPoint);
            return screenPoint.x >= 0f && screenPoint.x <= Screen.width
                && screenPoint.y >= 0f && screenPoint.y <= Screen.height;
        }

        /// <summary>
        /// The tile under the finger, on the ground (z = 0): the touch is projected onto the z = 0
        /// plane, turned into iso coordinates and floored to the tile that contains it.
        /// </summary>
        public static Vector3 GetIsoTilePosition(IsoWorld world, LeanFinger finger)
        {
            var camera = Camera.main;
            float distance = camera != null ? -camera.transform.position.z : 0f;
            Vector3 worldPoint = finger.GetWorldPosition(distance);
            Vector3 iso = world.ScreenToIso(worldPoint);
            return new Vector3(Mathf.Floor(iso.x), Mathf.Floor(iso.y), 0f);
        }
    }
}
