/*
 * Routes the shared InputController's click, drag and zoom events to handlers registered during a
 * war. WarUpdate_Enter attaches three dispatchers to InputController, and WarUpdate_Exit detaches
 * them. Each dispatcher calls handlers from the most recently added backwards and stops at the
 * first that returns true, so later registrations sit on top. Register and unregister calls only
 * queue the change in waiting and dying lists, which WarUpdate_Update merges. A handler can
 * therefore register or unregister during dispatch without changing the list being walked.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarInputController : WarItem
{
    /// <summary>
    /// Returning true consumes the event so handlers registered earlier are not called. Click
    /// handlers get a screen position; drag handlers get a screen offset.
    /// </summary>
    public delegate bool InputHandler(Vector3 screenPos);
    public delegate bool ZoomHandler(float screenDelta);

    /// <summary>
    /// Active handlers; the last element is the topmost and is called first.
    /// </summary>
    private MFList<InputHandler> clickHandlerList;
    /// <summary>
    /// Handlers waiting to be added, merged at the next WarUpdate_Update. The matching dying lists
    /// hold handlers waiting to be removed.
    /// </summary>
    private MFList<InputHandler> waitingClickHandlerList;
    private MFList<InputHandler> dyingClickHandlerList;

    private MFList<InputHandler> dragHandlerList;
    private MFList<InputHandler> waitingDragHandlerList;
    private MFList<InputHandler> dyingDragHandlerList;

    private MFList<ZoomHandler> zoomHandlerList;
    private MFList<ZoomHandler> waitingZoomHandlerList;
    private MFList<ZoomHandler> dyingZoomHandlerList;

    private InputController inputCtrl;

    private static WarInputController instance;
    public WarInputController() { }
    public static WarInputController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WarInputController();
            }

            return instance;
        }
    }

    /// <summary>
    /// Walks from last to first. Null entries are removed as they are met, and walking backwards
    /// keeps the indices still to be visited valid after RemoveAt. Always returns true to
    /// InputController, whether or not a handler consumed the click.
    /// </summary>
    private bool CallClickHandlers(Vector3 screenPos)
    {
        InputHandler handler = null;
        for (int i = clickHandlerList.size - 1; i >= 0; i--)
        {
            handler = clickHandlerList[i];  //EventHandler Order: Top -> Down
            if (handler == null)
            {
                clickHandlerList.RemoveAt(i);
            }
            else if (handler(screenPos))
            {
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Same dispatch order and null handling as clicks; the argument is the drag offset.
    /// </summary>
    private bool CallDragHandlers(Vector3 screenOffset)
    {
        InputHandler handler = null;
        for (int i = dragHandlerList.size - 1; i >= 0; i--)
        {
            handler = dragHandlerList[i];
            if (handler == null)
            {
                dragHandlerList.RemoveAt(i);
            }
            else if (handler(screenOffset))
            {
                break;
            }
        }

        return true;
    }

    private bool CallZoomHandlers(float screenDelta)
    {
        ZoomHandler handler = null;
        for (int i = zoomHandlerList.size - 1; i >= 0; i--)
        {
            handler = zoomHandlerList[i];
            if (handler == null)
            {
                zoomHandlerList.RemoveAt(i);
            }
            else if (handler(screenDelta))
            {
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Takes effect only after the next WarUpdate_Update, so a handler registered now misses events
    /// until then.
    /// </summary>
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

    #region WarItem Impl
    /// <summary>
    /// Caches the InputController instance and creates all nine lists; it must run before any
    /// handler is registered.
    /// </summary>
    public override void Reset()
    {
        inputCtrl = InputController.Instance;

        clickHandlerList = new MFList<InputHandler>();
        waitingClickHandlerList = new MFList<InputHandler>();
        dyingClickHandlerList = new MFList<InputHandler>();
        dragHandlerList = new MFList<InputHandler>();
        waitingDragHandlerList = new MFList<InputHandler>();
        dyingDragHandlerList = new MFList<InputHandler>();
        zoomHandlerList = new MFList<ZoomHandler>();
        waitingZoomHandlerList = new MFList<ZoomHandler>();
        dyingZoomHandlerList = new MFList<ZoomHandler>();
    }

    /// <summary>
    /// Releases and nulls every list. Registering before the next Reset throws
    /// NullReferenceException.
    /// </summary>
    public override void Clear()
    {
        clickHandlerList.Release();
        waitingClickHandlerList.Release();
        dyingClickHandlerList.Release();
        dragHandlerList.Release();
        waitingDragHandlerList.Release();
        dyingDragHandlerList.Release();
        zoomHandlerList.Release();
        waitingZoomHandlerList.Release();
        dyingZoomHandlerList.Release();

        clickHandlerList = null;
        waitingClickHandlerList = null;
        dyingClickHandlerList = null;
        dragHandlerList = null;
        waitingDragHandlerList = null;
        dyingDragHandlerList = null;
        zoomHandlerList = null;
        waitingZoomHandlerList = null;
        dyingZoomHandlerList = null;
    }

    /// <summary>
    /// Attaches the three dispatchers once per war-update stage. WarUpdate_Exit must run to detach
    /// them.
    /// </summary>
    public override void WarUpdate_Enter()
    {
        inputCtrl.RegisterClickHandler(new InputController.InputHandler(CallClickHandlers));
        inputCtrl.RegisterDragHandler(new InputController.InputHandler(CallDragHandlers));
        inputCtrl.RegisterZoomHandler(new InputController.ZoomHandler(CallZoomHandlers));
    }

    /// <summary>
    /// Additions are merged before removals, so a handler registered and unregistered in the same
    /// frame is added first and then passed to Remove.
    /// </summary>
    public override void WarUpdate_Update()
    {
        for (int i = 0; i < waitingClickHandlerList.size; i++)
        {
            clickHandlerList.Add(waitingClickHandlerList[i]);
        }
        waitingClickHandlerList.Clear();

        for (int i = 0; i < waitingDragHandlerList.size; i++)
        {
            dragHandlerList.Add(waitingDragHandlerList[i]);
        }
        waitingDragHandlerList.Clear();

        for (int i = 0; i < waitingZoomHandlerList.size; i++)
        {
            zoomHandlerList.Add(waitingZoomHandlerList[i]);
        }
        waitingZoomHandlerList.Clear();

        for (int i = 0; i < dyingClickHandlerList.size; i++)
        {
            clickHandlerList.Remove(dyingClickHandlerList[i]);
        }
        dyingClickHandlerList.Clear();

        for (int i = 0; i < dyingDragHandlerList.size; i++)
        {
            dragHandlerList.Remove(dyingDragHandlerList[i]);
        }
        dyingDragHandlerList.Clear();

        for (int i = 0; i < dyingZoomHandlerList.size; i++)
        {
            zoomHandlerList.Remove(dyingZoomHandlerList[i]);
        }
        dyingZoomHandlerList.Clear();
    }

    /// <summary>
    /// A new delegate for the same method on the same instance compares equal to the one created in
    /// WarUpdate_Enter, which lets InputController match it.
    /// </summary>
    public override void WarUpdate_Exit()
    {
        inputCtrl.UnregisterClickHandler(new InputController.InputHandler(CallClickHandlers));
        inputCtrl.UnregisterDragHandler(new InputController.InputHandler(CallDragHandlers));
        inputCtrl.UnregisterZoomHandler(new InputController.ZoomHandler(CallZoomHandlers));
    }
    #endregion WarItem Impl
}
