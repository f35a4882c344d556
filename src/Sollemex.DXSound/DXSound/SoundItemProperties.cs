using System;

namespace Sollemex.DXSound
{
    /// <summary>
    /// Keeps a sound item's markers in step with the manager's guide settings.
    /// </summary>
    public class SoundItemProperties
    {
        /// <summary>
        /// Moves the item's fade-out marker to the right guide position. New fades copy the
        /// default item's marker, so this sets where they start.
        /// </summary>
        public static void GuideMarkerPositionSet(SoundItem aSoundItem)
        {
            aSoundItem.FadeOutMoveToRightGuidePosition();
        }
    }
}
