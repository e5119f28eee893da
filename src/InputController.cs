/*
 * Turns raw touch input into press, click, drag, two-finger zoom and back-key events, and delivers
 * each to handlers other components register. Each Update first merges handlers queued since the
 * last frame, then runs ProcessInput, then drops handlers queued for removal, so the handler lists
 * never change size while being walked by registration calls. Per-finger state lives in
 * inputInfosDict, keyed by Unity's fingerId, with inputIds keeping the tracked ids in insertion
 * order. The drag, zoom and current-position fields are shared by all fingers and rewritten for
 * each touch as it is processed.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputController:MonoBehaviour
{
    /// <summary>
    /// Both tolerances are squared pixel distances (40 * 40 = 1600) so they can be compared against
    /// sqrMagnitude without a square root.
    /// </summary>
    private const float DRAG_TOLERANCE_SQUARE=40*40;
    private const float CLICK_TOLERANCE_SQUARE=40*40;
    /// <summary>
    /// Not squared: compared directly with a pixel distance in OnZooming.
    /// </summary>
    private const float ZOOM_TOLERANCE=2f;

    /// <summary>
    /// Starts false, so the controller ignores all input, the back key included, until something
    /// sets IsHandlingEvents to true.
    /// </summary>
    private static bool isHandlingEvents=false;

    public static bool IsHandlingEvents
    {
        get
        {
            return isHandlingEvents;
        }
        set
        {
            isHandlingEvents=value;
        }
    }

    /// <summary>
    /// Per-finger record. StartScreenPos is fixed when the touch is created; CurScreenPos stays at
    /// the start until a drag begins, the finger lifts or several fingers are down, so before a
    /// drag it is the reference point for the tolerance check.
    /// </summary>
    public class InputInfos
    {
        public Vector3 StartScreenPos;
        public Vector3 CurScreenPos;
        public Vector3 LastScreenPos;
        /// <summary>
        /// Filled from Touch.deltaPosition on Moved and set to zero on Stationary; OnZooming reads
        /// it.
        /// </summary>
        public Vector3 DeltaScreenPos;

        public InputInfos(Vector3 screenPos)
        {
            StartScreenPos=screenPos;
            CurScreenPos=StartScreenPos;

            LastScreenPos=Vector3.zero;
            DeltaScreenPos=Vector3.zero;
        }
    }

    /// <summary>
    /// Every handler returns true to stop the handlers after it from seeing the event.
    /// </summary>
    public delegate bool BackHandler();
    public delegate bool InputHandler(Vector3 screenPos);
    public delegate bool ZoomHandler(float screenDelta);

    private Dictionary<int,InputInfos> inputInfosDict;
    private Vector3 curPos;
    private InputInfos curInput;
    /// <summary>
    /// Kept alongside the dictionary so OnZoomStart and OnZooming can address the first two fingers
    /// by position.
    /// </summary>
    private MFList<int> inputIds;

    public InputInfos CurInput
    {
        get
        {
            return curInput;
        }
    }

    private bool isZooming;
    private bool isDragging;
    private float lastZoomingFingerDist;

    /// <summary>
    /// Each event kind has three lists: the live list, a waiting list for registrations and a dying
    /// list for removals, both applied in Update.
    /// </summary>
    private MFList<InputHandler> pressHandlerList;
    private MFList<InputHandler> waitingPressHandlerList;
    private MFList<InputHandler> dyingPressHandlerList;

    private MFList<InputHandler> clickHandlerList;
    private MFList<InputHandler> waitingClickHandlerList;
    private MFList<InputHandler> dyingClickHandlerList;

    private MFList<InputHandler> dragHandlerList;
    private MFList<InputHandler> waitingDragHandlerList;
    private MFList<InputHandler> dyingDragHandlerList;

    private MFList<ZoomHandler> zoomHandlerList;
    private MFList<ZoomHandler> waitingZoomHandlerList;
    private MFList<ZoomHandler> dyingZoomHandlerList;

    private MFList<BackHandler> backHandlerList;
    private MFList<BackHandler> waitingBackHandlerList;
    private MFList<BackHandler> dyingBackHandlerList;

    private static InputController instance;
    /// <summary>
    /// Creates a persistent GameObject on first access; AddComponent runs Awake right away, so the
    /// lists exist before the instance is returned.
    /// </summary>
    public static InputController Instance
    {
        get
        {
            if(instance==null)
            {
                GameObject go=new GameObject("InputController");
                DontDestroyOnLoad(go);
                instance=go.AddComponent<InputController>();
            }

            return instance;
        }
    }

    private void Awake()
    {
        inputIds=new MFList<int>();
        inputInfosDict=new Dictionary<int,InputInfos>();

        pressHandlerList=new MFList<InputHandler>();
        waitingPressHandlerList=new MFList<InputHandler>();
        dyingPressHandlerList=new MFList<InputHandler>();

        clickHandlerList=new MFList<InputHandler>();
        waitingClickHandlerList=new MFList<InputHandler>();
        dyingClickHandlerList=new MFList<InputHandler>();

        dragHandlerList=new MFList<InputHandler>();
        waitingDragHandlerList=new MFList<InputHandler>();
        dyingDragHandlerList=new MFList<InputHandler>();

        zoomHandlerList=new MFList<ZoomHandler>();
        waitingZoomHandlerList=new MFList<ZoomHandler>();
        dyingZoomHandlerList=new MFList<ZoomHandler>();

        backHandlerList=new MFList<BackHandler>();
        waitingBackHandlerList=new MFList<BackHandler>();
        dyingBackHandlerList=new MFList<BackHandler>();
    }

    private void OnDestroy()
    {
        // Clearing the static lets the next Instance access build a fresh controller.
        instance=null;
    }

    /// <summary>
    /// Registrations made during the frame's handlers take effect next frame; a handler
    /// unregistered before this Update still receives this frame's events, because removals run
    /// after ProcessInput.
    /// </summary>
    private void Update()
    {
        for(int i=0;i<waitingPressHandlerList.size;i++)
        {
            pressHandlerList.Add(waitingPressHandlerList[i]);
        }
        waitingPressHandlerList.Clear();

        for(int i=0;i<waitingClickHandlerList.size;i++)
        {
            clickHandlerList.Add(waitingClickHandlerList[i]);
        }
        waitingClickHandlerList.Clear();

        for(int i=0;i<waitingDragHandlerList.size;i++)
        {
            dragHandlerList.Add(waitingDragHandlerList[i]);
        }
        waitingDragHandlerList.Clear();

        for(int i=0;i<waitingZoomHandlerList.size;i++)
        {
            zoomHandlerList.Add(waitingZoomHandlerList[i]);
        }
        waitingZoomHandlerList.Clear();

        for(int i=0;i<waitingBackHandlerList.size;i++)
        {
            backHandlerList.Add(waitingBackHandlerList[i]);
        }
        waitingBackHandlerList.Clear();

        ProcessInput();

        for(int i=0;i<dyingPressHandlerList.size;i++)
        {
            pressHandlerList.Remove(dyingPressHandlerList[i]);
        }
        dyingPressHandlerList.Clear();

        for(int i=0;i<dyingClickHandlerList.size;i++)
        {
            clickHandlerList.Remove(dyingClickHandlerList[i]);
        }
        dyingClickHandlerList.Clear();

        for(int i=0;i<dyingDragHandlerList.size;i++)
        {
            dragHandlerList.Remove(dyingDragHandlerList[i]);
        }
        dyingDragHandlerList.Clear();

        for(int i=0;i<dyingZoomHandlerList.size;i++)
        {
            zoomHandlerList.Remove(dyingZoomHandlerList[i]);
        }
        dyingZoomHandlerList.Clear();

        for(int i=0;i<dyingBackHandlerList.size;i++)
        {
            backHandlerList.Remove(dyingBackHandlerList[i]);
        }
        dyingBackHandlerList.Clear();
    }

    private void CallPressHandlers()
    {
        // Walks from the end, so the handler registered last is called first and can consume the
        // event; null entries are removed in place, which is safe because the walk goes backwards.
        for(int i=pressHandlerList.size-1;i>=0;i--)
        {
            InputHandler handler=pressHandlerList[i];
            if(handler==null)
            {
                pressHandlerList.RemoveAt(i);
                continue;
            }

            // Press handlers get curPos, which ProcessCurrentTouch sets before calling this.
            bool isStopped=handler(curPos);
            if(isStopped)
            {
                break;
            }
        }
    }

    private void CallClickHandlers(Vector3 screenPos)
    {
        for(int i=clickHandlerList.size-1;i>=0;i--)
        {
            InputHandler handler=clickHandlerList[i];
            if(handler==null)
            {
                clickHandlerList.RemoveAt(i);
                continue;
            }

            bool isStopped=handler(screenPos);
            if(isStopped)
            {
                break;
            }
        }
    }

    /// <summary>
    /// The InputHandler parameter here is a movement offset, not a position.
    /// </summary>
    private void CallDragHandlers(Vector3 screenOffset)
    {
        for(int i=dragHandlerList.size-1;i>=0;i--)
        {
            InputHandler handler=dragHandlerList[i];
            if(handler==null)
            {
                dragHandlerList.RemoveAt(i);
                continue;
            }

            bool isStopped=handler(screenOffset);
            if(isStopped)
            {
                break;
            }
        }
    }

    private void CallZoomHandlers(float screenDelta)
    {
        for(int i=zoomHandlerList.size-1;i>=0;i--)
        {
            ZoomHandler handler=zoomHandlerList[i];
            if(handler==null)
            {
                zoomHandlerList.RemoveAt(i);
                continue;
            }

            bool isStopped=handler(screenDelta);
            if(isStopped)
            {
                break;
            }
        }
    }

    private void CallBackHandlers()
    {
        for(int i=backHandlerList.size-1;i>=0;i--)
        {
            BackHandler handler=backHandlerList[i];
            if(handler==null)
            {
                backHandlerList.RemoveAt(i);
                continue;
            }

            bool isStopped=handler();
            if(isStopped)
            {
                break;
            }
        }
    }

    /// <summary>
    /// A repeated fingerId replaces the old record; RemoveInput also clears isDragging.
    /// </summary>
    private InputInfos CreateInputInfos(int inputId)
    {
        if(inputInfosDict.ContainsKey(inputId))
        {
            RemoveInput(inputId);
        }

        InputInfos inputInfos=new InputInfos(curPos);
        inputInfosDict.Add(inputId,inputInfos);
        inputIds.Add(inputId);

        return inputInfos;
    }

    /// <summary>
    /// Makes a record for a finger whose Began phase was not seen, such as one still held after
    /// RemoveAllInput cleared it; that record then starts at the current position.
    /// </summary>
    private InputInfos GetInputInfos(int inputId)
    {
        InputInfos result=null;
        if(!inputInfosDict.TryGetValue(inputId,out result))
        {
            result=new InputInfos(curPos);
            inputInfosDict.Add(inputId,result);
            inputIds.Add(inputId);
        }

        return result;
    }

    private void RemoveInput(int inputId)
    {
        // A dropped finger ends any drag, so the next touch starts within the drag tolerance.
        isDragging=false;
        inputIds.Remove(inputId);
        inputInfosDict.Remove(inputId);
    }

    /// <summary>
    /// Iterates backwards because RemoveInput removes from inputIds.
    /// </summary>
    private void RemoveAllInput()
    {
        for(int i=inputIds.size-1;i>=0;i--)
        {
            RemoveInput(inputIds[i]);
        }
    }

    /// <summary>
    /// With several fingers down the position is only tracked, so neither drag nor drag handlers
    /// happen.
    /// </summary>
    private void OnInputHeldOn(bool isMultiTouch)
    {
        if(isMultiTouch)
        {
            curInput.CurScreenPos=curPos;
            return;
        }

        // Before a drag, CurScreenPos is still the start point, so this measures total travel;
        // after, it is the movement since the last drag update.
        Vector3 curDeltaVec=curPos-curInput.CurScreenPos;

        // Example: a finger from (100,100) to (150,100) gives (50,0), 2500 > 1600, so dragging
        // starts.
        if(!isDragging)
        {
            float curDeltaSquare=curDeltaVec.sqrMagnitude;
            if(curDeltaSquare>DRAG_TOLERANCE_SQUARE)
            {
                isDragging=true;
            }
        }

        if(isDragging)
        {
            curInput.LastScreenPos=curInput.CurScreenPos;
            curInput.CurScreenPos=curPos;

            // Handlers get the negated movement, (-50,0,0) in that example.
            CallDragHandlers(-curDeltaVec);
        }
    }

    /// <summary>
    /// The position is updated even for multi-touch so the zoom code sees final positions.
    /// </summary>
    private void OnInputEnd(bool isMultiTouch)
    {
        curInput.LastScreenPos=curInput.CurScreenPos;
        curInput.CurScreenPos=curPos;

        if(isMultiTouch)
        {
            return;
        }

        isDragging=false;

        // Example: start (100,100), end (120,110) gives 400 + 100 = 500 < 1600, so a click fires.
        float inputOffsetSquare=(curInput.CurScreenPos-curInput.StartScreenPos).sqrMagnitude;
        if(inputOffsetSquare<CLICK_TOLERANCE_SQUARE)
        {
            CallClickHandlers(curPos);
        }
    }

    private void OnZoomStart()
    {
        isZooming=true;

        // Records the starting gap between the first two tracked fingers; OnZoomStart only runs
        // when exactly two are tracked.
        lastZoomingFingerDist=Vector3.Distance(inputInfosDict[inputIds[0]].CurScreenPos,inputInfosDict[inputIds[1]].CurScreenPos);
    }

    private void OnZooming()
    {
        //得到每个手指的移动矢量
        float curScreenDelta=Vector3.Distance(inputInfosDict[inputIds[0]].DeltaScreenPos,inputInfosDict[inputIds[1]].DeltaScreenPos);
        // Example: per-frame moves (-3,0) and (3,0) are 6 apart, passing the 2 pixel tolerance;
        // below it the frame is skipped and lastZoomingFingerDist stays as it was.
        if(curScreenDelta<ZOOM_TOLERANCE)
        {
            return;
        }

        float curFingerDist=Vector3.Distance(inputInfosDict[inputIds[0]].CurScreenPos,inputInfosDict[inputIds[1]].CurScreenPos);
        if(curFingerDist<lastZoomingFingerDist)
        {
            //是缩小，就改成负值
            curScreenDelta=-curScreenDelta;
        }

        // Saved so the next frame's sign compares against this frame's gap.
        lastZoomingFingerDist=curFingerDist;
        //把这个delta传给外面
        CallZoomHandlers(curScreenDelta);
    }

    private void OnZoomEnd()
    {
        isZooming=false;
    }

    /// <summary>
    /// Queued rather than added, so a handler registered from inside a handler call does not change
    /// the list being walked.
    /// </summary>
    public void RegisterPressHandler(InputHandler inputHandler)
    {
        waitingPressHandlerList.Add(inputHandler);
    }

    public void UnregisterPressHandler(InputHandler inputHandler)
    {
        dyingPressHandlerList.Add(inputHandler);
    }

    public void RegisterClickHandler(InputHandler inputHandler)
    {
        waitingClickHandlerList.Add(inputHandler);
    }

    public void UnregisterClickHandler(InputHandler inputHandler)
    {
        dyingClickHandlerList.Add(inputHandler);
    }

    public void RegisterDragHandler(InputHandler inputHandler)
    {
        waitingDragHandlerList.Add(inputHandler);
    }

    public void UnregisterDragHandler(InputHandler inputHandler)
    {
        dyingDragHandlerList.Add(inputHandler);
    }

    public void RegisterZoomHandler(ZoomHandler zoomHandler)
    {
        waitingZoomHandlerList.Add(zoomHandler);
    }

    public void UnregisterZoomHandler(ZoomHandler zoomHandler)
    {
        dyingZoomHandlerList.Add(zoomHandler);
    }

    public void RegisterBackHandler(BackHandler backHandler)
    {
        waitingBackHandlerList.Add(backHandler);
    }

    public void UnregisterBackHandler(BackHandler backHandler)
    {
        dyingBackHandlerList.Add(backHandler);
    }

    /// <summary>
    /// Dispatches one touch by phase; curPos and curInput must be set first because every later
    /// step reads them.
    /// </summary>
    private void ProcessCurrentTouch(Touch touch,bool isMultiTouch)
    {
        curPos=new Vector3(touch.position.x,touch.position.y,0);


        if(touch.phase==TouchPhase.Began)
        {
            curInput=CreateInputInfos(touch.fingerId);
            CallPressHandlers();
        }else{
            curInput=GetInputInfos(touch.fingerId);

            if(touch.phase==TouchPhase.Moved)
            {
                OnInputHeldOn(isMultiTouch);
                // Set after OnInputHeldOn so the zoom step later this frame reads this frame's
                // delta.
                curInput.DeltaScreenPos=new Vector3(touch.deltaPosition.x,touch.deltaPosition.y,0f);
            }else if(touch.phase==TouchPhase.Stationary)
            {
                OnInputHeldOn(isMultiTouch);
                curInput.DeltaScreenPos=Vector3.zero;
            }else if(touch.phase==TouchPhase.Ended)
            {
                OnInputEnd(isMultiTouch);
                RemoveInput(touch.fingerId);
            }else if(touch.phase==TouchPhase.Canceled)
            {
                // A cancelled touch is dropped without click or drag handling.
                RemoveInput(touch.fingerId);
            }
        }
    }

    private void ProcessTouch()
    {
        // Counted once so every touch this frame is handled as multi-touch when more than one
        // finger is down.
        int numTouch=Input.touchCount;

        for(int i=0;i<Input.touchCount;i++)
        {
            ProcessCurrentTouch(Input.touches[i],(numTouch>1));
        }

        // Clears records left behind when fingers vanish without an Ended or Canceled phase.
        if(numTouch==0 && inputIds.size>0)
        {
            RemoveAllInput();
        }

        // Two tracked fingers turn off dragging; the first such frame only measures the gap, later
        // frames report zoom.
        if(inputIds.size==2)
        {
            // Handle double touch
            isDragging=false;
            if(!isZooming)
            {
                OnZoomStart();
            }else{
                OnZooming();
            }
        }else if(isZooming)
        {
            OnZoomEnd();
        }
    }

    private void ProcessInput()
    {
        if(!isHandlingEvents)
        {
            return;
        }

        // On key release only, so one press calls the back handlers once.
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            CallBackHandlers();
        }

        // While UICamera.hoveredObject is non-null, all tracked fingers are dropped and touches
        // skipped, so a gesture begun there starts fresh when it leaves.
        if(UICamera.hoveredObject!=null)
        {
            RemoveAllInput();
            return;
        }

        ProcessTouch();
    }
}
