/*
 * Gives implementing types one back-button event that subscribers can attach handlers to.
 */
using System;
using BriveRa.Models;

namespace BriveRa.Droid.Models
{
    internal interface IBackButtonWatchable
    {
        event EventHandler BackButtonPressed;
    }
}
