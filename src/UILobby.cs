/*
 * Runs the lobby window, where the player hosts a game, joins one by address, or starts a
 * single-player or multiplayer war. InitWnd binds five NGUI handlers and registers three
 * client-event handlers, and ClearWnd removes all of them. Hosting calls StartServer; the
 * server-initialized event then hides the host, join and single-war buttons and shows the
 * multi-war button and AI toggle. Joining stores the typed address on NetController and connects;
 * the connect event hides the single-war and server buttons. mNeedAI mirrors the toggle and is
 * passed along when a multiplayer war starts.
 */
using UnityEngine;

public class UILobby : UIBehaviour
{
    UIButton mServerBtn;
    UIButton mClientBtn;
    UIButton mStartMultiWarBtn;
    UIButton mStartSingleWarBtn;

    UIInput mServerInfoInput;

    UIToggle mNeedAIToggle;

    UILabel mNetInfosLabel;

    protected override void InitWnd()
    {
        Transform tempTrans = null;

        tempTrans = FindChildTrans("ServerBtn");
        mServerBtn = tempTrans.GetComponent<UIButton>();
        EventDelegate.Add(mServerBtn.onClick, new EventDelegate.Callback(OnClickServerBtn));

        tempTrans = FindChildTrans("ClientBtn");
        mClientBtn = tempTrans.GetComponent<UIButton>();
        EventDelegate.Add(mClientBtn.onClick, new EventDelegate.Callback(OnClickClientBtn));

        tempTrans = FindChildTrans("StartMultiWarBtn");
        mStartMultiWarBtn = tempTrans.GetComponent<UIButton>();
        EventDelegate.Add(mStartMultiWarBtn.onClick, new EventDelegate.Callback(OnClickStartMultiWarBtn));

        tempTrans = FindChildTrans("StartSingleWarBtn");
        mStartSingleWarBtn = tempTrans.GetComponent<UIButton>();
        EventDelegate.Add(mStartSingleWarBtn.onClick, new EventDelegate.Callback(OnClickStartSingleWarBtn));

        tempTrans = FindChildTrans("ServerInfoInput");
        mServerInfoInput = tempTrans.GetComponent<UIInput>();

        tempTrans = FindChildTrans("NeedAIToggle");
        mNeedAIToggle = tempTrans.GetComponent<UIToggle>();
        EventDelegate.Add(mNeedAIToggle.onChange, new EventDelegate.Callback(OnChangeNeedAIToggle));

        tempTrans = FindChildTrans("NetInfosLabel");
        mNetInfosLabel = tempTrans.GetComponent<UILabel>();

        // These handlers take an untyped argument and are unregistered in ClearWnd. Without that,
        // the event manager would keep calling into this window after it is cleared.
        ClientEventManager.Instance.Register(ClientEvent.CE_SERVER_INITIALIZED, OnServerStarted);
        ClientEventManager.Instance.Register(ClientEvent.CE_CONNECT_TO_SERVER, OnClientConnetToServer);
        ClientEventManager.Instance.Register(ClientEvent.CE_PLAYER_CONNECTED, OnClientConnected);
    }

    protected override void ClearWnd()
    {
        EventDelegate.Remove(mServerBtn.onClick, new EventDelegate.Callback(OnClickServerBtn));
        EventDelegate.Remove(mClientBtn.onClick, new EventDelegate.Callback(OnClickClientBtn));
        EventDelegate.Remove(mStartMultiWarBtn.onClick, new EventDelegate.Callback(OnClickStartMultiWarBtn));
        EventDelegate.Remove(mStartSingleWarBtn.onClick, new EventDelegate.Callback(OnClickStartSingleWarBtn));

        EventDelegate.Remove(mNeedAIToggle.onChange, new EventDelegate.Callback(OnChangeNeedAIToggle));

        ClientEventManager.Instance.Unregister(ClientEvent.CE_PLAYER_CONNECTED, OnClientConnected);
        ClientEventManager.Instance.Unregister(ClientEvent.CE_SERVER_INITIALIZED, OnServerStarted);
        ClientEventManager.Instance.Unregister(ClientEvent.CE_CONNECT_TO_SERVER, OnClientConnetToServer);
    }

    protected override void OnDisplay_Update()
    {

    }

    void OnClickServerBtn()
    {
        NetController.Instance.StartServer();
    }

    void OnClickClientBtn()
    {
        string ipAddr = mServerInfoInput.value;
        // An empty field does nothing. Any other text is handed to NetController as the address,
        // unchanged.
        if (string.IsNullOrEmpty(ipAddr)) { return; }

        NetController.Instance.ipAddr = ipAddr;
        NetController.Instance.ConnetToServer();
    }

    void OnClickStartMultiWarBtn()
    {
        LobbyController.Instance.TryToStartMultiWar(mNeedAI);
        // The window hides right after the start request, whatever that request leads to.
        Hide();
    }

    void OnClickStartSingleWarBtn()
    {
        LobbyController.Instance.TryToStartSingleWar();
        Hide();
    }

    /// <summary>
    /// This is updated only through the toggle's onChange, so it stays false until the toggle
    /// changes.
    /// </summary>
    bool mNeedAI;
    void OnChangeNeedAIToggle()
    {
        mNeedAI = mNeedAIToggle.value;
    }

    void OnServerStarted(object arg)
    {
        mServerBtn.gameObject.SetActive(false);
        mClientBtn.gameObject.SetActive(false);

        // On the host, the input field is reused to show the machine's own address for others to
        // type in.
        mServerInfoInput.value = Network.player.ipAddress;

        mNetInfosLabel.text = "externalIP : " + Network.player.externalIP
             + " ; externalPort : " + Network.player.externalPort
             + " ; guid : " + Network.player.guid
             + " ; port : " + Network.player.port;

        mStartSingleWarBtn.gameObject.SetActive(false);
        mStartMultiWarBtn.gameObject.SetActive(true);

        mNeedAIToggle.gameObject.SetActive(true);
        // Each time a server starts, the AI toggle begins unchecked.
        mNeedAIToggle.value = false;
    }

    void OnClientConnected(object arg)
    {
        CE_NetworkPlayerArg cArg = arg as CE_NetworkPlayerArg;
        // Arguments of any other type are ignored.
        if (cArg == null) { return; }
        mServerInfoInput.value = "connected : " + cArg.Player.ipAddress;
    }

    void OnClientConnetToServer(object arg)
    {
        mStartSingleWarBtn.gameObject.SetActive(false);

        // On a client, the first entry of Network.connections is the server it connected to.
        mServerInfoInput.value = "connected to : " + Network.connections[0].ipAddress;

        mServerBtn.gameObject.SetActive(false);

        mServerInfoInput.value = Network.connections[0].ipAddress;
    }
}
