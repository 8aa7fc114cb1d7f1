// Stand-in for SteamVR's input (Valve.VR): action sets and the boolean and Vector2 actions, whose states the scene host sets.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    /// <summary>
    /// This stub has only the first three of SteamVR's input sources; SteamVR's enum goes on with
    /// more, such as the feet, head and gamepad.
    /// </summary>
    public enum SteamVR_Input_Sources
    {
        Any,
        LeftHand,
        RightHand,
    }

    public class SteamVR_ActionSet
    {
        public string fullPath;

        public SteamVR_ActionSet(string fullPath)
        {
            this.fullPath = fullPath;
        }
    }

    public abstract class SteamVR_Action
    {
        public string fullPath;

        protected SteamVR_Action(string fullPath)
        {
            this.fullPath = fullPath;
        }
    }

    public class SteamVR_Action_Boolean : SteamVR_Action
    {
        readonly Dictionary<SteamVR_Input_Sources, bool> states = new Dictionary<SteamVR_Input_Sources, bool>();
        readonly Dictionary<SteamVR_Input_Sources, int> changedFrames = new Dictionary<SteamVR_Input_Sources, int>();

        public SteamVR_Action_Boolean(string fullPath) : base(fullPath)
        {
        }

        /// <summary>The device's side: the change is seen in the next frame that runs.</summary>
        public void SetState(SteamVR_Input_Sources source, bool state)
        {
            if (GetState(source) != state)
            {
                states[source] = state;
                changedFrames[source] = Time.frameCount + 1;
            }
        }

        public bool GetState(SteamVR_Input_Sources source) =>
            source == SteamVR_Input_Sources.Any
                ? GetState(SteamVR_Input_Sources.LeftHand) || GetState(SteamVR_Input_Sources.RightHand)
                : states.TryGetValue(source, out bool s) && s;

        bool ChangedNow(SteamVR_Input_Sources source) => changedFrames.TryGetValue(source, out int f) && f == Time.frameCount;

        public bool GetStateDown(SteamVR_Input_Sources source) => GetState(source) && ChangedNow(source);

        public bool GetStateUp(SteamVR_Input_Sources source) => !GetState(source) && ChangedNow(source);
    }

    public class SteamVR_Action_Vector2 : SteamVR_Action
    {
        readonly Dictionary<SteamVR_Input_Sources, Vector2> axes = new Dictionary<SteamVR_Input_Sources, Vector2>();

        public SteamVR_Action_Vector2(string fullPath) : base(fullPath)
        {
        }

        public void SetAxis(SteamVR_Input_Sources source, Vector2 axis) => axes[source] = axis;

        public Vector2 GetAxis(SteamVR_Input_Sources source) => axes.TryGetValue(source, out Vector2 v) ? v : Vector2.zero;
    }
}
