// Stand-in for Mono.Android's Android.Text (+ .Style, .Method): text-change events, input types, spannable text.
namespace Android.Text
{
    using System;
    using System.Collections.Generic;

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        /// <summary>The new text: a Java string (also an ICharSequence whose ToString() is the text).</summary>
        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        TextVariationNormal = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassPhone = 3,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextFlagCapSentences = 16384,
        TextFlagMultiLine = 131072,
        TextVariationEmailAddress = 32,
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;
        /// <summary>
        /// A null source gives empty text in this stub, unlike Android, which throws a
        /// NullPointerException.
        /// </summary>
        public SpannableString(string source) => text = source ?? string.Empty;
        public int Length() => text.Length;
        public char CharAt(int index) => text[index];
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
    }
}

namespace Android.Text.Method
{
    internal static class Placeholder
    {
    }
}
