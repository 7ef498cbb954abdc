/*
 * Fills a horizontal scroll list with pooled friend entries, ordered by prestige. ShowFriends
 * clears the list at once, stores the friends and sets a flag, and the next Update rebuilds the
 * entries from the stored list. After each rebuild and on each enable, horizontal scrolling is
 * turned on only when the grid is at least as wide as the viewport.
 */
using System;
using System.Collections.Generic;
using Cloud;
using Lean;
using UnityEngine;
using UnityEngine.UI;

namespace UI.LocationTabs
{
    [RequireComponent(typeof (ScrollRect))]
    public class FriendsScrollPanel : MonoBehaviour
    {
        public GameObject FriendPrefab;

        private ScrollRect _scroll;
        private GridLayoutGroup _grid;

        private List<FbUser> _friends;
        private bool _needUpdate;

        #region Unity

        private void Awake()
        {
            Init();
        }

        private void OnEnable()
        {
            // Grid width is cells plus gaps between them. For example, 3 children with cell width
            // 100 and spacing 10 give 320, so horizontal scrolling is on only if the viewport is
            // at most 320 wide.
            var needSize = _grid.cellSize.x*_grid.transform.childCount
                           + _grid.spacing.x*(_grid.transform.childCount - 1);
            _scroll.horizontal = needSize >= _scroll.viewport.rect.width;
            // Rebuilding again on enable redraws the stored friends once the object is active.
            _needUpdate = true;
        }

        private void Update()
        {
            if (_needUpdate)
            {
                _needUpdate = false;
                RebuildFriends(_friends);
            }
        }

        #endregion

        private void Init()
        {
            _scroll = GetComponent<ScrollRect>();
            _grid = _scroll.content.GetComponent<GridLayoutGroup>();
        }

        /// <summary>
        /// Init runs here too, because ShowFriends can run before Awake if the panel has never been
        /// active.
        /// </summary>
        private void Clear()
        {
            if (_scroll == null || _grid == null)
            {
                Init();
            }

            // Going from the last index down keeps the remaining indices valid if despawning takes
            // a child out of the content.
            for (var i = _scroll.content.childCount - 1; i >= 0; i--)
            {
                LeanPool.Despawn(_scroll.content.GetChild(i).gameObject, 0f);
            }
        }

        public void ShowFriends(List<FbUser> friends)
        {
            Clear();

            _friends = friends;
            _needUpdate = true;
        }

        private void RebuildFriends(List<FbUser> friends)
        {
            Clear();

            if (friends == null)
            {
                return;
            }

            // Sorts the caller's list in place, highest prestige first. The difference is reduced
            // to its sign because the comparer must return an int.
            friends.Sort((user1, user2) =>
            {
                var res = user2.Prestige - user1.Prestige;
                return res > 0 ? 1 : res < 0 ? -1 : 0;
            });

            foreach (var friend in friends)
            {
                var item = LeanPool.Spawn(FriendPrefab);
                item.transform.SetParent(_scroll.content);
                item.transform.localScale = Vector3.one;

                var itemScript = item.GetComponent<FriendPanel>();
                itemScript.SetFriend(friend);

                LayoutRebuilder.MarkLayoutForRebuild(item.GetComponent<RectTransform>());
            }

            // This runs after the spawns, so childCount already includes the new entries.
            var needSize = _grid.cellSize.x*_grid.transform.childCount
                           + _grid.spacing.x*(_grid.transform.childCount - 1);
            _scroll.horizontal = needSize >= _scroll.viewport.rect.width;
        }
    }
}
