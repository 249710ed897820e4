/*
 * Connects the game to an online PvP server over a WebSocket and feeds the server's messages into
 * the running match. GameSocket wraps native WinHTTP calls and runs each blocking connect, send
 * and receive on a pool thread. OnlineClient owns one socket at a time and starts a background
 * receive loop that queues whole text messages; Update drains that queue on the main thread,
 * parses each one into an OnlineMessage and dispatches it by type. Outgoing OnlineRequest objects
 * are serialized to JSON and written one at a time under a semaphore. A server close, or a receive
 * or send failure, becomes a synthetic disconnected message, so teardown always happens on the
 * main thread.
 */
using System.Collections.Concurrent;using System.Collections.Generic;using System.Net.WebSockets;using System.Text;using System.Threading;using System.Threading.Tasks;using UnityEngine;using System.ComponentModel;using System.Runtime.InteropServices;
namespace SnowballSquad
{
    // Windows WinHTTP WebSocket; TLS is handled by Windows.
    internal sealed class GameSocket:System.IDisposable
    {
        [DllImport("winhttp.dll",SetLastError=true,CharSet=CharSet.Unicode)]static extern System.IntPtr WinHttpOpen(string agent,uint access,string proxy,string bypass,uint flags);
        [DllImport("winhttp.dll",SetLastError=true,CharSet=CharSet.Unicode)]static extern System.IntPtr WinHttpConnect(System.IntPtr session,string host,ushort port,uint reserved);
        [DllImport("winhttp.dll",SetLastError=true,CharSet=CharSet.Unicode)]static extern System.IntPtr WinHttpOpenRequest(System.IntPtr connection,string verb,string path,string version,string referer,System.IntPtr accept,uint flags);
        [DllImport("winhttp.dll",SetLastError=true)]static extern bool WinHttpSetOption(System.IntPtr handle,uint option,System.IntPtr buffer,uint length);
        [DllImport("winhttp.dll",SetLastError=true)]static extern bool WinHttpSetTimeouts(System.IntPtr handle,int resolve,int connect,int send,int receive);
        [DllImport("winhttp.dll",SetLastError=true,CharSet=CharSet.Unicode)]static extern bool WinHttpSendRequest(System.IntPtr request,string headers,uint headersLength,System.IntPtr optional,uint optionalLength,uint totalLength,System.IntPtr context);
        [DllImport("winhttp.dll",SetLastError=true)]static extern bool WinHttpReceiveResponse(System.IntPtr request,System.IntPtr reserved);
        [DllImport("winhttp.dll",SetLastError=true,CharSet=CharSet.Unicode)]static extern bool WinHttpQueryHeaders(System.IntPtr request,uint info,string name,out uint buffer,ref uint length,System.IntPtr index);
        [DllImport("winhttp.dll",SetLastError=true)]static extern System.IntPtr WinHttpWebSocketCompleteUpgrade(System.IntPtr request,System.IntPtr context);
        [DllImport("winhttp.dll")]static extern uint WinHttpWebSocketSend(System.IntPtr socket,uint type,byte[] buffer,uint length);
        [DllImport("winhttp.dll")]static extern uint WinHttpWebSocketReceive(System.IntPtr socket,byte[] buffer,uint length,out uint read,out uint type);
        [DllImport("winhttp.dll")]static extern bool WinHttpCloseHandle(System.IntPtr handle);
        /// <summary>
        /// These stay zero until ConnectAsync succeeds. Dispose closes them and sets them back to
        /// zero.
        /// </summary>
        private System.IntPtr session,connection,websocket;
        /// <summary>
        /// Makes the hand-over of handles in ConnectAsync and Dispose exclusive. A Dispose that
        /// races a connect either closes the stored handles or makes the connect throw and close
        /// its own.
        /// </summary>
        private readonly object gate=new object();
        private bool disposed;
        public WebSocketState State{get;private set;}=WebSocketState.None;
        /// <summary>
        /// Relies on SetLastError=true on the imports. The socket send and receive calls return
        /// their error code directly, so they do not go through Check.
        /// </summary>
        private static void Check(bool ok){if(!ok)throw new Win32Exception(Marshal.GetLastWin32Error());}
        public Task ConnectAsync(System.Uri uri,CancellationToken token)=>Task.Run(()=>
        {
            // These locals hold the handles until ownership passes to the fields. The finally
            // block closes any that are still nonzero.
            var openedSession=System.IntPtr.Zero;var openedConnection=System.IntPtr.Zero;var request=System.IntPtr.Zero;var openedSocket=System.IntPtr.Zero;
            try
            {
                // The token is only checked before the first call and after the upgrade. Once a
                // native call has started, the token does not interrupt it.
                token.ThrowIfCancellationRequested();
                // The 15-second receive timeout bounds the handshake response wait only; it is lifted
                // before the upgrade, since the socket takes the request's timeouts and an idle
                // server may send nothing for longer. A fresh session is opened per connection and
                // owned by this instance.
                openedSession=WinHttpOpen("SnowballSquad/0.4",4,null,null,0);Check(openedSession!=System.IntPtr.Zero);Check(WinHttpSetTimeouts(openedSession,5000,5000,5000,15000));
                openedConnection=WinHttpConnect(openedSession,uri.Host,(ushort)uri.Port,0);Check(openedConnection!=System.IntPtr.Zero);
                request=WinHttpOpenRequest(openedConnection,"GET",uri.PathAndQuery,null,null,System.IntPtr.Zero,uri.Scheme=="wss"?8388608u:0);Check(request!=System.IntPtr.Zero);
                Check(WinHttpSetOption(request,114,System.IntPtr.Zero,0));Check(WinHttpSendRequest(request,null,0,System.IntPtr.Zero,0,0,System.IntPtr.Zero));Check(WinHttpReceiveResponse(request,System.IntPtr.Zero));
                // The status is read as a number into a 4-byte uint. Anything other than 101
                // Switching Protocols is rejected, so a 403 becomes "WebSocket upgrade returned
                // HTTP 403".
                uint bytes=4;uint status;Check(WinHttpQueryHeaders(request,536870931,null,out status,ref bytes,System.IntPtr.Zero));if(status!=101)throw new System.InvalidOperationException("WebSocket upgrade returned HTTP "+status);
                Check(WinHttpSetTimeouts(request,5000,5000,5000,0));openedSocket=WinHttpWebSocketCompleteUpgrade(request,System.IntPtr.Zero);Check(openedSocket!=System.IntPtr.Zero);
                token.ThrowIfCancellationRequested();
                // Zeroing the locals after the transfer makes the finally block skip them. The
                // request handle is not kept, so it is always closed.
                lock(gate){if(disposed)throw new System.ObjectDisposedException("GameSocket");session=openedSession;connection=openedConnection;websocket=openedSocket;openedSocket=openedConnection=openedSession=System.IntPtr.Zero;State=WebSocketState.Open;}
            }finally{if(request!=System.IntPtr.Zero)WinHttpCloseHandle(request);if(openedSocket!=System.IntPtr.Zero)WinHttpCloseHandle(openedSocket);if(openedConnection!=System.IntPtr.Zero)WinHttpCloseHandle(openedConnection);if(openedSession!=System.IntPtr.Zero)WinHttpCloseHandle(openedSession);}
        },token);
        public Task SendAsync(System.ArraySegment<byte> data,WebSocketMessageType type,bool end,CancellationToken token)=>Task.Run(()=>
        {
            // Copies the segment into a new array because the native call reads from index 0 and
            // ignores the segment's offset. Text maps to buffer type 2 and any other type to 0.
            token.ThrowIfCancellationRequested();var payload=new byte[data.Count];System.Array.Copy(data.Array,data.Offset,payload,0,data.Count);
            uint result=WinHttpWebSocketSend(websocket,type==WebSocketMessageType.Text?2u:0u,payload,(uint)payload.Length);if(result!=0)throw new Win32Exception((int)result);
        },token);
        public Task<WebSocketReceiveResult> ReceiveAsync(System.ArraySegment<byte> buffer,CancellationToken token)=>Task.Run(()=>
        {
            // Reads at most buffer.Count bytes into a temporary array. Only the bytes actually
            // read are then copied to the segment's offset.
            token.ThrowIfCancellationRequested();var bytes=new byte[buffer.Count];uint read,type,result=WinHttpWebSocketReceive(websocket,bytes,(uint)bytes.Length,out read,out type);
            // Type 4 marks a close frame. Setting CloseReceived makes OnlineClient's receive loop
            // stop after this call.
            if(result!=0)throw new Win32Exception((int)result);System.Array.Copy(bytes,0,buffer.Array,buffer.Offset,(int)read);if(type==4)State=WebSocketState.CloseReceived;
            // Maps type 4 to Close, types 0 and 1 to Binary and the rest to Text. End of message
            // is true only for 0, 2 and 4, so types 1 and 3 are fragments the caller keeps
            // appending to.
            return new WebSocketReceiveResult((int)read,type==4?WebSocketMessageType.Close:type<2?WebSocketMessageType.Binary:WebSocketMessageType.Text,type==0||type==2||type==4);
        },token);
        /// <summary>
        /// Sets disposed under the lock so a connect still in flight throws instead of storing
        /// handles. A repeat call finds zero handles and closes nothing.
        /// </summary>
        public void Dispose(){lock(gate){disposed=true;State=WebSocketState.Closed;if(websocket!=System.IntPtr.Zero)WinHttpCloseHandle(websocket);if(connection!=System.IntPtr.Zero)WinHttpCloseHandle(connection);if(session!=System.IntPtr.Zero)WinHttpCloseHandle(session);session=connection=websocket=System.IntPtr.Zero;}}
    }
    [System.Serializable]public sealed class OnlineFriend{public string id,name,code;public bool online;}
    [System.Serializable]public sealed class OnlinePlayer{public string id,name;public int team,character,skin,throws,pack;public float x,z,hp,ax,az;public float charge,dodge,ability;public bool packing;}
    [System.Serializable]public sealed class OnlineBall{public int id,team,ball,trail;public float x,y,z;}
    [System.Serializable]public sealed class OnlineWall{public float x,z,w,d;}
    /// <summary>
    /// Holds the fields of every kind of server message in one class. JsonUtility fills fields by
    /// name and leaves any that are absent at 0, false or null.
    /// </summary>
    [System.Serializable]public sealed class OnlineMessage
    {
        public string type,id,token,name,message,code,match;public int map,winner,count,capacity,xp,coins,r1,r2;public float time;public bool done;
        public OnlinePlayer[] players;public OnlineBall[] balls;public OnlineWall[] walls;
        public int[] owned,claimed;public int equipped;
        public OnlineFriend[] friends,requests,sent,invites;
        public int[] ballOwned,trailOwned,packOwned;public int ball,trail,pack;
        public int games1,games2,wins1,wins2,delta1,delta2;
    }
    [System.Serializable]public sealed class OnlineRequest
    {
        /// <summary>
        /// size defaults to 1, so a request that never sets it still serializes size 1.
        /// </summary>
        public string type,id,token,name,code,target,slot;public int character,seq,skin,tier,item,size=1;public float mx,mz,ax,az;public bool charge,release,dodge,ability;
    }
    /// <summary>
    /// Execution order 100 makes Update and LateUpdate run after scripts with a lower order in the
    /// same frame.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public sealed class OnlineClient:MonoBehaviour
    {
        public string Status{get;private set;}="Connect to play with friends or enter ranked.";
        public bool Connected{get;private set;}
        /// <summary>
        /// Uses Unity's object truth test, so this is false while match is unset or destroyed.
        /// </summary>
        public bool Playing=>match&&match.Online;
        public string RoomCode{get;private set;}="";
        public string AccountId{get;private set;}
        /// <summary>
        /// Lets state messages start a match. Request and accepting an invite set it, and Leave
        /// clears it.
        /// </summary>
        private bool awaitingMatch;
        public int Character{get;set;}
        public System.Action ProfileChanged;
        public System.Action SocialChanged;
        public OnlineMessage Profile{get;private set;}
        public OnlineMessage SocialState{get;private set;}
        public string DisplayName=>PlayerPrefs.GetString(AccountKey("name"),"Snowballer");
        /// <summary>
        /// With a "--pvp-smoke=a" argument, key "id" becomes "pvp.test.a.id", giving each test
        /// process its own stored account.
        /// </summary>
        private string AccountKey(string key)
        {
            foreach(var arg in System.Environment.GetCommandLineArgs())
                if(arg.StartsWith("--pvp-smoke="))return "pvp.test."+arg.Substring(12)+"."+key;
            // One account per installation.
            return "online."+key;
        }
        /// <summary>
        /// Filled from pool threads and drained only in Update on the main thread.
        /// </summary>
        private readonly ConcurrentQueue<string> incoming=new ConcurrentQueue<string>();
        /// <summary>
        /// Allows one send at a time, so fire-and-forget sends never overlap on the socket.
        /// </summary>
        private readonly SemaphoreSlim sendLock=new SemaphoreSlim(1,1);
        private GameSocket socket;
        private CancellationTokenSource cancellation;
        private MatchManager match;
        private float sendAt;
        /// <summary>
        /// Pre-incremented before each input send, so the first input carries seq 1.
        /// </summary>
        private int sequence;
        /// <summary>
        /// Accumulate one-shot inputs between throttled sends.
        /// </summary>
        private bool pendingRelease,pendingDodge,pendingAbility;
        public void Initialize(MatchManager owner)
        {
            match=owner;Character=Wearables.Character;
        }
        public async void Connect()
        {
            // Ignores repeat calls while a socket exists. Close sets socket back to null, so a
            // reconnect works after a failure.
            if(socket!=null)return;Status="Connecting…";cancellation=new CancellationTokenSource();socket=new GameSocket();
            string endpoint="wss://pvp.snowball.example/pvp";
            // The last "--pvp-server=" argument wins. Substring(13) skips exactly that prefix.
            foreach(var arg in System.Environment.GetCommandLineArgs())if(arg.StartsWith("--pvp-server="))endpoint=arg.Substring(13);
            try
            {
                await socket.ConnectAsync(new System.Uri(endpoint),cancellation.Token);
                // Not awaited, so the loop runs alongside the auth send. It is started first so
                // the server's auth reply is read.
                Receive(socket,cancellation.Token);
                // On a first run the stored id and token are empty. Update saves the values from
                // the auth reply.
                await Send(new OnlineRequest{type="auth",id=PlayerPrefs.GetString(AccountKey("id"),""),token=PlayerPrefs.GetString(AccountKey("token"),""),name=DisplayName});
            }
            catch(System.Exception error)
            {
                Status="Could not connect. Try again.";
                UnityEngine.Debug.LogWarning("PvP connection: "+error);
                Close();
            }
        }
        private async Task Receive(GameSocket ws,CancellationToken token)
        {
            // Caps each incoming message at 65536 bytes.
            var bytes=new byte[65536];
            // A cancellation caused by Close ends the loop silently. Any other failure is reported
            // as disconnected unless the token was already cancelled.
            try
            {
                while(ws.State==WebSocketState.Open)
                {
                    int used=0;WebSocketReceiveResult result;
                    do
                    {
                        // Each fragment lands right after the previous one. For example, fragments
                        // of 40000 and 10000 bytes fill bytes 0 to 49999.
                        result=await ws.ReceiveAsync(new System.ArraySegment<byte>(bytes,used,bytes.Length-used),token);
                        if(result.MessageType==WebSocketMessageType.Close){incoming.Enqueue("{\"type\":\"disconnected\"}");return;}
                        // A message that fills all 65536 bytes without ending throws here. The
                        // catch below reports that as a disconnect.
                        used+=result.Count;if(used>=bytes.Length&&!result.EndOfMessage)throw new System.InvalidOperationException("Oversized snapshot");
                    }while(!result.EndOfMessage);
                    // Decodes only once every fragment has arrived, so multi-byte characters split
                    // across fragments still decode correctly.
                    incoming.Enqueue(Encoding.UTF8.GetString(bytes,0,used));
                }
            }catch(System.OperationCanceledException){}catch(System.Exception){if(!token.IsCancellationRequested)incoming.Enqueue("{\"type\":\"disconnected\"}");}
        }
        private async Task Send(OnlineRequest request)
        {
            // Captures the socket and token at call time, so a Close during the await cannot swap
            // them mid-send.
            var bytes=Encoding.UTF8.GetBytes(JsonUtility.ToJson(request));var ws=socket;var token=cancellation!=null?cancellation.Token:CancellationToken.None;
            // A request made while the socket is not open is dropped without any error.
            await sendLock.WaitAsync();try{if(ws!=null&&ws.State==WebSocketState.Open)await ws.SendAsync(new System.ArraySegment<byte>(bytes),WebSocketMessageType.Text,true,token);}catch(System.Exception){if(!token.IsCancellationRequested)incoming.Enqueue("{\"type\":\"disconnected\"}");}finally{sendLock.Release();}
        }
        public void Request(string type,int size=1,string code="")
        {
            // For example, a size of 2 sets "Searching ranked 2v2…".
            if(!Connected){Status="Connect first.";return;}Status=type=="queue"?"Searching ranked "+size+"v"+size+"…":"Contacting room…";
            awaitingMatch=true;
            // The code is trimmed and upper-cased, so " ab12 " is sent as "AB12".
            RoomCode="";Send(new OnlineRequest{type=type,size=size,character=Character,code=code.Trim().ToUpperInvariant()});
        }
        public void Leave()
        {
            awaitingMatch=false;
            if(Connected)Send(new OnlineRequest{type="leave"});
            // The local match is ended even when no connection exists.
            match.EndOnline();RoomCode="";Status="Ready to play.";
        }
        public void Economy(string operation,int value=0)
        {
            // The same value is sent as both skin and tier.
            if(Connected)Send(new OnlineRequest{type=operation,skin=value,tier=value});
        }
        public void Equipment(string slot,int item,bool buy=false)
        {
            if(Connected)Send(new OnlineRequest{type=buy?"item_buy":"item_equip",slot=slot,item=item});
        }
        public void Social(string operation,string target="",string value="")
        {
            if(!Connected){Status="Connect first.";return;}
            if(operation=="accept_invite")awaitingMatch=true;
            // The value goes out as both code and name, whichever field the operation uses.
            Send(new OnlineRequest{type=operation,target=target,code=value,name=value,character=Character});
        }
        private void Update()
        {
            string raw;while(incoming.TryDequeue(out raw))
            {
                // A message that cannot be parsed is skipped and the queue keeps draining.
                OnlineMessage m;try{m=JsonUtility.FromJson<OnlineMessage>(raw);}catch(System.Exception){continue;}
                // Connected is set before Social("social") so that call is not refused. The id and
                // token are saved for the next auth.
                if(m.type=="auth"){Connected=true;AccountId=m.id;Profile=m;Status="Connected. Ranked 1v1: "+m.r1+" / 2v2: "+m.r2;PlayerPrefs.SetString(AccountKey("id"),m.id);PlayerPrefs.SetString(AccountKey("token"),m.token);PlayerPrefs.Save();Social("social");ProfileChanged?.Invoke();}
                else if(m.type=="profile"){Profile=m;PlayerPrefs.SetString(AccountKey("name"),m.name);PlayerPrefs.Save();ProfileChanged?.Invoke();}
                else if(m.type=="social"){SocialState=m;SocialChanged?.Invoke();}
                else if(m.type=="room"){RoomCode=m.code;Status="Room "+m.code+"  /  "+m.count+" of "+m.capacity+" players";}
                else if(m.type=="queue")Status=m.message;
                else if(m.type=="state")
                {
                    // Drops snapshots that arrive when no match was requested and none is running.
                    if(!awaitingMatch&&!Playing)continue;
                    if(!Playing)
                    {
                        // The first accepted snapshot hides the menu and starts the online match
                        // from it.
                        GetComponent<FrontEnd>().HideForOnline();
                        match.BeginOnline(m,AccountId);
                        Status="Match in progress";
                    }
                    // wasFinished is read before applying the snapshot, so the profile is
                    // requested once, on the transition to done.
                    bool wasFinished=match.Phase==MatchPhase.Finished;match.ApplyOnline(m,AccountId);if(m.done&&!wasFinished)Send(new OnlineRequest{type="profile"});
                }
                else if(m.type=="error")Status=m.message;
                else if(m.type=="disconnected")
                {
                    // Close runs first, so the cancelled loop and sends add no further disconnect
                    // messages.
                    Status="Connection lost. Reconnect from Online.";Close();match.EndOnline();match.OpenMenu();
                }
            }
        }
        private void LateUpdate()
        {
            // No input is sent unless a match is running and the client is connected.
            if(!Playing||!Connected)return;
            // One-shot inputs are OR-ed across frames between sends, so a release, dodge or
            // ability pressed on a frame that isn't sent is still delivered once; they are consumed
            // from the command here, as the actor's step does offline.
            var command=match.Player.Command;pendingRelease|=command.release;pendingDodge|=command.dodge;pendingAbility|=command.ability;
            // Clears the flags on the live command every frame, even when nothing is sent this
            // frame.
            match.Player.Command.ability=match.Player.Command.dodge=match.Player.Command.release=false;
            if(Time.unscaledTime<sendAt)return;
            // Throttles input to one send per 0.033 s of unscaled time, about 30 a second,
            // whatever the time scale.
            sendAt=Time.unscaledTime+0.033f;
            // The 2D move's y becomes mz, while aim uses its x and z directly.
            Send(new OnlineRequest{type="input",seq=++sequence,mx=command.move.x,mz=command.move.y,ax=command.aim.x,az=command.aim.z,charge=command.charge,release=pendingRelease,dodge=pendingDodge,ability=pendingAbility});
            // Reset only after a send, so each press goes out exactly once.
            pendingRelease=pendingDodge=pendingAbility=false;
        }
        /// <summary>
        /// Cancels before disposing, so a receive or send failing on the closed handles sees a
        /// cancelled token and enqueues nothing.
        /// </summary>
        private void Close(){Connected=false;SocialState=null;cancellation?.Cancel();socket?.Dispose();socket=null;cancellation?.Dispose();cancellation=null;}
        /// <summary>
        /// Releases the native handles when the component is destroyed.
        /// </summary>
        private void OnDestroy(){Close();}
    }
}
