/*
 * Carries the position of a clicked item to click event handlers.
 */
using System;

namespace BriveRa.Droid.Adapters
{
    public class ItemClickEventArgs : EventArgs
    {
        public readonly int Position;

        public ItemClickEventArgs(int position)
        {
            this.Position = position;
        }
    }
}
