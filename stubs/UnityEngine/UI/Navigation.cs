// Stand-in for uGUI's Navigation: how keyboard/gamepad selection moves between selectables.
using System;

namespace UnityEngine.UI
{
    public struct Navigation : IEquatable<Navigation>
    {
        /// <summary>
        /// Only None and Automatic exist here; Unity's Mode also has Horizontal, Vertical and
        /// Explicit.
        /// </summary>
        [Flags]
        public enum Mode
        {
            None = 0,
            Automatic = 3
        }

        public Mode mode { get; set; }
        public bool wrapAround { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };

        public bool Equals(Navigation other) =>
            mode == other.mode && wrapAround == other.wrapAround && selectOnUp == other.selectOnUp
            && selectOnDown == other.selectOnDown && selectOnLeft == other.selectOnLeft && selectOnRight == other.selectOnRight;
    }
}
