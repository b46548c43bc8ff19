// Stand-in for Unity's IMGUI Event and EventType (UnityEngine): one plain event per frame, taken from the host's input.
using System;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Repaint;
        public KeyCode keyCode { get; set; }

        static KeyCode[] keys;

        // the frame's event: a mouse press or release, else a key press, else a repaint
        internal static Event fromInput()
        {
            Event e = new Event();
            for (int b = 0; b < 3; b++)
            {
                if (Input.GetMouseButtonDown(b)) { e.type = EventType.MouseDown; return e; }
                if (Input.GetMouseButtonUp(b)) { e.type = EventType.MouseUp; return e; }
            }
            if (keys == null) keys = Array.FindAll((KeyCode[])Enum.GetValues(typeof(KeyCode)),
                k => (int)k != 0 && !k.ToString().StartsWith("Mouse") && !k.ToString().StartsWith("Joystick"));
            foreach (KeyCode k in keys)
                if (Input.GetKeyDown(k)) { e.type = EventType.KeyDown; e.keyCode = k; return e; }
            return e;
        }
    }
}
