/*
 * Stand-in for the game, not the game: the settings window's controls, drawn as text lines. The
 * user's input waits in Clicks (checkbox or button labels) and SliderInput (value by the slider's
 * 1-based place in the window) and is applied as the control is drawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}

namespace Verse
{
    public class Listing_Standard
    {
        public static readonly HashSet<string> Clicks = new();
        public static readonly Dictionary<int, float> SliderInput = new();

        private int sliders;

        public void Begin(Rect rect) => sliders = 0;

        public void End() { }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (Clicks.Remove(label))
                checkOn = !checkOn;
            Console.WriteLine($"[{(checkOn ? "x" : " ")}] {label}");
        }

        public void Gap(float gapHeight = 12f) => Console.WriteLine();

        public void Label(string label) => Console.WriteLine(label);

        /// <summary>Returns the value the user set for this slider, or the given one, kept within min..max.</summary>
        public float Slider(float val, float min, float max)
        {
            sliders++;
            if (SliderInput.Remove(sliders, out float input))
                val = input;
            val = Math.Clamp(val, min, max);
            Console.WriteLine($"slider {sliders}: {val:0.##} ({min:0.##}..{max:0.##})");
            return val;
        }

        public bool ButtonText(string label)
        {
            Console.WriteLine($"[ {label} ]");
            return Clicks.Remove(label);
        }
    }
}
