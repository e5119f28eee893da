// Stand-in for Unity's Input: touches and key releases fed by the start program and the tests, one queued
// event per frame (a touch as finger 0: Began, Moved..., Ended on successive frames).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { Escape = 27 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Queue<Touch> sTouchQueue = new Queue<Touch>();
        private static readonly Queue<KeyCode> sKeyUpQueue = new Queue<KeyCode>();
        private static Touch[] sTouches = new Touch[0];
        private static KeyCode? sKeyUp;
        private static Vector2 sLastPosition;

        public static int touchCount { get { return sTouches.Length; } }
        public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }

        public static bool GetKeyUp(KeyCode key) { return sKeyUp == key; }

        internal static void QueueTouch(TouchPhase phase, Vector2 position)
        {
            lock (sTouchQueue) sTouchQueue.Enqueue(new Touch { fingerId = 0, phase = phase, position = position });
        }

        internal static void QueueKeyUp(KeyCode key)
        {
            lock (sKeyUpQueue) sKeyUpQueue.Enqueue(key);
        }

        // Called by the frame loop at the start of each frame.
        internal static void NextFrame()
        {
            lock (sTouchQueue)
            {
                if (sTouchQueue.Count > 0)
                {
                    Touch touch = sTouchQueue.Dequeue();
                    touch.deltaPosition = touch.phase == TouchPhase.Began ? Vector2.zero : touch.position - sLastPosition;
                    sLastPosition = touch.position;
                    sTouches = new Touch[] { touch };
                }
                else sTouches = new Touch[0];
            }
            lock (sKeyUpQueue) sKeyUp = sKeyUpQueue.Count > 0 ? sKeyUpQueue.Dequeue() : (KeyCode?)null;
        }
    }
}
