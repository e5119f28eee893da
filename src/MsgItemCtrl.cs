/*
 * A floating text message that is shown, fades out and then parks off screen for reuse, driven by
 * a three-state FSMMachine. It is not a MonoBehaviour, so its owner must call Update every frame.
 * The constructor parents the object, resets its transform, sets color and text, and starts the
 * machine in Show. Reset revives only a hidden item, and MoveUp shifts the item upward by a fixed
 * step.
 */
using UnityEngine;
using System.Collections.Generic;

public class MsgItemCtrl
{
    private Transform   trans;
    private UILabel     label;
    private float       nextEventTime;
    private FSMMachine  fsmMachine;

    /// <summary>
    /// Upward shift per MoveUp call, in local units.
    /// </summary>
    private const float MOVE_UP_Y = 38;
    /// <summary>
    /// Local y that a hidden message is moved to.
    /// </summary>
    private const float HIDE_POS_Y = 408;
    /// <summary>
    /// Seconds a message stays fully opaque before it starts fading.
    /// </summary>
    private const float SHOW_DURATION = 0.8f;
    /// <summary>
    /// Alpha lost per second. Starting from 1, the fade takes 1 / 0.8 = 1.25 s.
    /// </summary>
    private const float FADE_OUT_SPEED = 0.8f;

    public MsgItemCtrl(GameObject msgObj, Transform parent, string msg, Color color)
    {
        trans = msgObj.transform;
        trans.parent = parent;
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;

        label = msgObj.GetComponent<UILabel>();
        label.color = color;
        label.text = msg;

        InitFSMMachine();
    }

    public bool IsHide
    {
        get { return fsmMachine.State == FSMState.UI_MSG_HIDE;}
    }

    /// <summary>
    /// Each state lists the event that leads to the next one: Show to FadeOut, FadeOut to Hide,
    /// and Hide back to Show when the item is reused.
    /// </summary>
    private void InitFSMMachine()
    {
        //----------Transition----------
        Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>    transitions
            = new Dictionary<FSMState, Dictionary<FSMEvent, FSMState>>
                {
                    // ui msg fade out state
                    { FSMState.UI_MSG_FADE_OUT,
                        new Dictionary<FSMEvent,FSMState>()
                        {     
                            // ui msg Hide Event
                            {FSMEvent.UI_MSG_HIDE,  FSMState.UI_MSG_HIDE},
                        }                        
                    },
                    // ui msg hide state
                    { FSMState.UI_MSG_HIDE,
                        new Dictionary<FSMEvent,FSMState>()
                        {     
                            // ui msg Show Event
                            {FSMEvent.UI_MSG_SHOW,  FSMState.UI_MSG_SHOW},
                        }
                    },
                    // ui msg show state
                    { FSMState.UI_MSG_SHOW,
                        new Dictionary<FSMEvent,FSMState>()
                        {     
                            // ui msg fade out Event
                            {FSMEvent.UI_MSG_FADE_OUT,  FSMState.UI_MSG_FADE_OUT},
                        }
                    },
                };

        // Every state registers start, update and end functions, even the empty ones.
        Dictionary<FSMState, FSMMachine.StateFunc>  startFuncs
            = new Dictionary<FSMState, FSMMachine.StateFunc>();

        Dictionary<FSMState, FSMMachine.StateFunc>  updateFuncs
            = new Dictionary<FSMState, FSMMachine.StateFunc>();

        Dictionary<FSMState, FSMMachine.StateFunc>  endFuncs
            = new Dictionary<FSMState, FSMMachine.StateFunc>();

        //--------------------Setup startFuncs, updateFuncs and endFuncs--------------------
        //----------FSMState Show ----------
        startFuncs.Add(FSMState.UI_MSG_SHOW, OnShow_Start);
        updateFuncs.Add(FSMState.UI_MSG_SHOW, OnShow_Update);
        endFuncs.Add(FSMState.UI_MSG_SHOW, OnShow_End);
        
        //----------FSMState FadeOut ----------
        startFuncs.Add(FSMState.UI_MSG_FADE_OUT, OnFadeOut_Start);
        updateFuncs.Add(FSMState.UI_MSG_FADE_OUT, OnFadeOut_Update);
        endFuncs.Add(FSMState.UI_MSG_FADE_OUT, OnFadeOut_End);

        //----------FSMState Hide ----------
        startFuncs.Add(FSMState.UI_MSG_HIDE, OnHide_Start);
        updateFuncs.Add(FSMState.UI_MSG_HIDE, OnHide_Update);
        endFuncs.Add(FSMState.UI_MSG_HIDE, OnHide_End);
                
        //Init start state
        FSMState state = FSMState.UI_MSG_SHOW;

        //Init FSM
        fsmMachine = new FSMMachine(transitions, startFuncs, updateFuncs, endFuncs, state);
    }

    /// <summary>
    /// Moves the message back to the origin, which undoes any MoveUp offset and the hide position.
    /// It also restores full alpha and schedules the fade for SHOW_DURATION from now.
    /// </summary>
    private void OnShow_Start()
    {
        trans.localPosition = Vector3.zero;
        label.alpha = 1;
        nextEventTime = Time.time + SHOW_DURATION;
    }

    /// <summary>
    /// Compares against an absolute time, so the wait is not affected by frame rate.
    /// </summary>
    private void OnShow_Update()
    {
        if (Time.time >= nextEventTime)
        {
            fsmMachine.OnEvent(FSMEvent.UI_MSG_FADE_OUT);
        }
    }

    private void OnShow_End()
    {
    }

    private void OnFadeOut_Start(){}

    /// <summary>
    /// Lowers alpha by time, at about 0.013 per frame at 60 fps. When the next value would be zero
    /// or below, it switches to Hide without writing that value.
    /// </summary>
    private void OnFadeOut_Update()
    {
        float alpha = label.alpha - Time.deltaTime * FADE_OUT_SPEED;
        if (alpha <= 0)
        {
            fsmMachine.OnEvent(FSMEvent.UI_MSG_HIDE);
        }
        else
        {
            label.alpha = alpha;
        }
    }

    private void OnFadeOut_End()
    {
    }

    /// <summary>
    /// Changes only y and keeps x and z.
    /// </summary>
    private void OnHide_Start()
    {
        Vector3 pos = trans.localPosition;
        pos.y = HIDE_POS_Y;
        trans.localPosition = pos;        
    }

    private void OnHide_Update()
    {
    }

    private void OnHide_End()
    {
    }

    /// <summary>
    /// Only a state that accepts UI_MSG_SHOW, which is Hide alone, lets the item be reused. Calls
    /// made while it is showing or fading are ignored and the new text is dropped.
    /// </summary>
    public void Reset(string msg, Color color)
    {
        if (fsmMachine.CheckEvent(FSMEvent.UI_MSG_SHOW))
        {
            label.color = color;
            label.text = msg;
            fsmMachine.OnEvent(FSMEvent.UI_MSG_SHOW);
        }
    }

    /// <summary>
    /// Offsets add up: three calls raise the message by 114 until the next Show start resets it.
    /// </summary>
    public void MoveUp()
    {
        Vector3 pos = trans.localPosition;
        pos.y += MOVE_UP_Y;
        trans.localPosition = pos;
    }

    public void Update()
    {
        fsmMachine.Update();
    }
}
