/*
 * Lists the input checks a field can request: none, email address or phone number.
 */
using System;
using Android.App;
using Android.Content;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using BriveRa.Droid.Models;
using Type = System.Type;

namespace BriveRa.Droid.Controls
{
    public enum FieldValidation
    {
        /// <summary>
        /// Zero member, so an unset FieldValidation defaults to None.
        /// </summary>
        None,
        Email,
        Phone
    }
}
