using Enums;
using Sound;
using UnityEngine;
using Utils;

namespace UI.Buttons
{
    /// <summary>
    /// Back button of a menu screen: slides TargetScreen in from Direction, or, with Empty as the
    /// target, slides the current screen out towards Direction and uncovers the scene.
    /// MainUiSystem.Back presses the first one under the current screen.
    /// </summary>
    public class ScreenChangeButton : MonoBehaviour
    {
        public MenuScreens TargetScreen = MenuScreens.Locations;
        public Direction Direction = Direction.Left;

        private bool _oneUse;
        private MenuScreens _oneUseScreen;
        private Direction _oneUseDirection;

        /// <summary>
        /// A pending one-use target ends with its screen, so a later visit uses the button's own
        /// target again.
        /// </summary>
        private void OnDisable()
        {
            _oneUse = false;
        }

        /// <summary>
        /// Sets the target for the next press only, e.g. back to the city when the screen was
        /// opened from there. Later presses use TargetScreen and Direction again.
        /// </summary>
        public void SetOneUse(MenuScreens screen, Direction direction)
        {
            _oneUse = true;
            _oneUseScreen = screen;
            _oneUseDirection = direction;
        }

        public void GoToNextScreen()
        {
            var screen = TargetScreen;
            var direction = Direction;
            if (_oneUse)
            {
                screen = _oneUseScreen;
                direction = _oneUseDirection;
                _oneUse = false;
            }

            PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
            var mainUi = PersistentSingleton<MainUiSystem>.Instance;
            if (screen == MenuScreens.Empty)
            {
                mainUi.HideCurrentScreen(direction);
            }
            else
            {
                mainUi.ShowScreen(screen, direction);
            }
        }
    }
}
