/*
 * Runs inside Unity as an agent for a remote tool that talks over SOLRARO_Socket. Each Update
 * handles at most one incoming message: it reads a two-byte command, dispatches on it, and answers
 * with a reply built in one shared buffer. Every reply starts writing at _mHeadLen and stores its
 * payload length at offset 2. Objects are addressed by brace strings such as
 * "{Level=..,tag=..,name=..,index=..}", parsed by _mParseNodePath and _mGetNodeParam. Watches
 * registered by the remote side are kept per level and checked on a timer, and each one fires
 * once. A new connection triggers a hello and then the loaded level.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ObveRia : MonoBehaviour
{
	/// <summary>
	/// Command codes. Incoming messages carry one in their first two bytes, and outgoing messages
	/// write one right after the header; the *Return codes are the matching replies.
	/// </summary>
	const short MsgHello = 1;
	const short MsgClickScreenObjectPath = 5;
	const short MsgClickNode = 10;
	const short MsgClickNodeReturn = 11;
	const short MsgWatchSelf = 14;
	const short MsgWatchSelfReturn = 15;
	const short MsgLevelInfo = 17;
	const short MsgWatchClickTagPos = 18;
	const short MsgWatchOneMessage = 19;
	const short MsgWatchNode = 21;
	const short MsgWatchNodeReturn = 22;
	const short MsgWatchTriggered = 23;
	const short MsgUnwatchNode = 24;
	const short MsgUnwatchNodeReturn = 25;
	const short MsgWatchState = 31;
	const short MsgQueryInfo = 126;
	const short MsgDebugFlag = 127;

	/// <summary>
	/// Sub-queries of MsgQueryInfo. They travel in that message's msgid field and are chosen in
	/// _MessageQueryInfo.
	/// </summary>
	const short QueryGameObjects = 1;
	const short QueryFrameRate = 4;
	const short QueryColliderRects = 5;
	const short QueryPartialList = 10;

	/// <summary>
	/// OR'd into a watch entry's stored msgid once it has fired; _PushWatchList removes entries
	/// that carry it, and the (short) cast when reading the entry drops it.
	/// </summary>
	const long WatchTriggeredMark = 0x10000L;
	/// <summary>
	/// Each tagPathCount value packs a name's order id in the upper 16 bits and a running sibling
	/// counter in the lower 16; see _mGetNameID.
	/// </summary>
	const uint NameIndexMask = 0xFFFFu;
	const uint NameOrderMask = 0xFFFF0000u;

	public SOLRARO_Socket		mJFSocket;
	/// <summary>
	/// Bytes reserved before each payload. Every builder starts writing here, and the length stored
	/// at offset 2 does not count them.
	/// </summary>
	int						_mHeadLen = 6;
	/// <summary>
	/// Sent inside the level-info message only.
	/// </summary>
	short					gVersion = 0x101;

	/// <summary>
	/// Level name (or "AllLevels") maps to watch keys "name#tag#index", and each key maps to the
	/// requesting msgid, plus WatchTriggeredMark once the watch has fired.
	/// </summary>
	Dictionary<string, Dictionary<string, long>> mWatchList = new Dictionary<string, Dictionary<string, long>>();
	/// <summary>
	/// Every outgoing message is built in this one buffer, so building a message overwrites the one
	/// before it.
	/// </summary>
	byte[] 					mCachedBuffer = new byte[1024*128];
	/// <summary>
	/// Last seen Application.loadedLevel; -1 means no level has been seen yet.
	/// </summary>
	int 					mCachedLevel = -1;
	float					_mUITimer= 0f;
	/// <summary>
	/// Watch checks run only when the accumulated time exceeds this; at 60 fps a frame's deltaTime
	/// of about 0.0167 s already exceeds it, so checks run every frame.
	/// </summary>
	float					_mUIIntervalSec = 0.01f;
	
	//FPS
	int 					Frame =0;
	float 					FrameTime =0;
	/// <summary>
	/// Written by _CalculateFPS and reported by the frame-rate replies.
	/// </summary>
	float					fps =0f;

	/// <summary>
	/// Distinct scene roots, refilled by _mFlushRootObjCache.
	/// </summary>
	List<GameObject>		RootobjList = new List<GameObject>();
	/// <summary>
	/// Every object name seen so far mapped to its packed order id and sibling counter; names are
	/// never removed.
	/// </summary>
	Dictionary<string, uint> tagPathCount = new Dictionary<string, uint>();

	/// <summary>
	/// Set by MsgDebugFlag. It switches click coordinates between local hit coordinates and
	/// fractions of the collider's extent.
	/// </summary>
	bool bTest;
	// Use this for initialization
	void Start ()
    {
		UTILS.Log ("ObveRia Start");
		// Gets the shared socket; keeping this object across level loads lets the connection flag,
		// the watches and the name ids survive scene changes.
		mJFSocket = SOLRARO_Socket.GetInstance();
		DontDestroyOnLoad(gameObject); 
		
		UTILS.Log ("ObveRia Start Over");
	}
	// Update is called once per frame
	void Update ()
    {
		// Runs the watch checks for the loaded level and then for the "AllLevels" bucket. The
		// connection is checked before a message is handled, so a hello sent on connecting goes
		// out before any reply in the same Update.
		_mUITimer += Time.deltaTime;
		if(_mUITimer > _mUIIntervalSec)
		{
			_PushWatchList(Application.loadedLevelName);
			_PushWatchList("AllLevels");
		    _mUITimer =0;
		}
		
		
		//connect and clear 
		_CheckEventor();
		
		_HandleOneMessage();
		
		_CalculateFPS();

	}
	//FPS
	void _CalculateFPS()
	{
		// Counts frames until more than 0.1 s has passed. For example, 6 frames over 0.1002 s give
		// about 59.88 fps, and then both counters restart.
		++Frame;
		FrameTime+= Time.deltaTime;
		if(FrameTime > 0.1)
		{
			fps = (float)((double)Frame / FrameTime);
			Frame = 0;
			FrameTime =0f;
		}
	}	
	
	void _HandleOneMessage()
	{
		
		//get message from server
		byte[] msg = mJFSocket.pullOneMsg();
		// pullOneMsg gives null when nothing is queued, so each frame handles at most one message.
		if(msg != null)
		{
			HandlerOneMsg(msg);
		}
		
		handlerGUIElementInput () ;
		
	}	
	bool _mConnected = false;
	void _CheckEventor()
	{
		// Acts only when the connection state changes. Connecting sends the hello, then the level
		// if one is already cached; disconnecting only updates the flag.
		if( _mConnected!=mJFSocket.isConnected() )
		{
			_mConnected = mJFSocket.isConnected();
			if(_mConnected)
			{
				_MessageSendHello();//send command start, tell mydefine what version we are used.
				
				if( mCachedLevel != -1 )
				{
					_MessageSendLevelInfo(); //tell the server which level is loaded
				}
			}
		}
		
		// Starts at -1, so the first Update always caches the loaded level. It is reported only
		// once this Update has seen the connection, so the hello always goes first.
		if(mCachedLevel != Application.loadedLevel)
		{
			mCachedLevel = Application.loadedLevel;
			if(_mConnected)
				_MessageSendLevelInfo(); //tell the server which level is loaded
		}		
		
	}
	
	
	/// <summary>
	/// Level changes are detected instead by polling loadedLevel in _CheckEventor.
	/// </summary>
	void OnLevelWasLoaded(int x)
	{
	}

	/// <summary>
	/// Tries cameras from highest to lowest depth. The first camera whose pixelRect holds pos and
	/// whose ray hits a collider decides the result: the collider's GameObject, the world hit point
	/// and that camera. pos is in Unity screen pixels with y measured from the bottom. With no hit
	/// it returns null, a zero hit point and a null camera.
	/// </summary>
	GameObject GetTopHitNode(Vector2 pos, out Vector3 hit, out Camera camPtr)
	{
		Camera[] cameras = Camera.allCameras;
		UTILS.Log("Camera Number: " + cameras.Length);
		
		SortByDepth(ref cameras);
		UTILS.Log("after sort Camera Number: " + cameras.Length);
		// This loop only logs; the search is the loop that follows.
		for (int c = cameras.Length - 1; c >= 0; c--)
		{
			Camera cam = cameras[c];
			UTILS.Log(string.Format("Sort Name:{0} depth:{1}    Enabled:{2}", cam.name,cam.depth, cam.enabled ));
		}		
		for (int c = cameras.Length - 1; c >= 0; c--)
		{
			Camera cam = cameras[c];
			UTILS.Log("list camera sorted,  name: " + cam.name + "   depth " + cam.depth );
			Vector3 _ScreenPos= new Vector3( pos.x,pos.y, 0);
			// A camera whose viewport covers only part of the screen is skipped for points outside
			// it.
			if(cam.pixelRect.Contains(_ScreenPos))
			{
				Ray ray = cam.ScreenPointToRay(_ScreenPos);
				RaycastHit lastHit;
				if( Physics.Raycast(ray, out lastHit) )
				{
					camPtr = cam;
					hit=lastHit.point;
					if(lastHit.collider.gameObject==null)
					{
						UTILS.Log("hitobj is null!");
					}
					return (lastHit.collider.gameObject);
				}
			}
		}
		camPtr= null;
		hit = Vector3.zero;
		return null;
	}
	/// <summary>
	/// Returns the first GUIElement, in FindObjectsOfType order, whose HitTest accepts the
	/// position, or null if none does.
	/// </summary>
	GUIElement GetGUIElement(Vector2 uvpos)
	{
		foreach (GUIElement element in UnityEngine.Object.FindObjectsOfType(typeof(GUIElement)) as GUIElement[])
		{
			if (element.HitTest(uvpos))
			{
				return element;
			}
		}
		return null;
	}
	//================================
	void handlerGUIElementInput ()
	{ 	if (Input.touchCount >0) 
		{ 
			Touch touch = Input.touches[0]; 
			UnityEngine.TouchPhase phase = touch.phase; 
		}
	}

	/// <summary>
	/// Logs every GameObject with its name, tag, instance id and the index from _mGetTagIndex.
	/// </summary>
	void DumpGameObjects()
	{
		string SceneInfo = string.Empty;

		System.Object[] objArrays = UnityEngine.Object.FindObjectsOfType(typeof(GameObject));
		SceneInfo+=string.Format("[GameObject length:{0}]\n", objArrays.Length );

		Debug.Log (SceneInfo);
		for (int i=0; i<objArrays.Length; i++)
        {
			GameObject node  = (GameObject)(objArrays[i]);
			string Scene_i= "Scene_"+i+":";
			Scene_i += string.Format("Name:{0},Tag:{1},Instance:{2},{3}\n" , node.name , node.tag , node.GetInstanceID(), _mGetTagIndex(node) );
			Debug.Log(Scene_i );
		}
	}
	
	/// <summary>
	/// Each message starts with a two-byte command. Most commands then carry a two-byte msgid,
	/// which the reply echoes, and a UTF-8 path that fills the rest of the message.
	/// </summary>
	void HandlerOneMsg(byte[] msgbody)
	{
		int 	offset 	= 0;
		short	cmd = UTILS.GetShort_C( msgbody, offset);offset+=2;
		UTILS.Log( string.Format("Message Header  MessageType: {0} " ,cmd ) );

		switch(cmd) 
		{
		case MsgWatchClickTagPos:
		{
			// Click positions are two shorts in screen pixels with y measured from the top;
			// _HandlerClickTagMessage flips y.
			short	posx = UTILS.GetShort_C( msgbody,offset);offset+=2;
			short 	posy = UTILS.GetShort_C( msgbody,offset);
			_HandlerClickTagMessage( posx, posy );
			break;
		}
		case MsgWatchOneMessage:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			string sWatchPath = new string( System.Text.Encoding.UTF8.GetChars(msgbody, offset, msgbody.Length-offset) );
			UTILS.Log(string.Format( "msgid:{0},ory:{1}", msgid, sWatchPath ));
			// The same one-shot watch as MsgWatchNode.
			_mWatchOneNode( msgid, sWatchPath );
			break;
		}
		case MsgWatchNode:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			string sWatchPath = new string(System.Text.Encoding.UTF8.GetChars(msgbody, offset, msgbody.Length-offset) );
			UTILS.Log(string.Format( "msgid:{0},ory:{1}", msgid, sWatchPath ));
			_mWatchOneNode(msgid, sWatchPath);
			break;
		}
		case MsgUnwatchNode:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			string sWatchPath = new string( System.Text.Encoding.UTF8.GetChars( msgbody, offset, msgbody.Length-offset ) );
			UTILS.Log( string.Format( "msgid:{0},ory:{1}", msgid, sWatchPath ) );
			_mUnwatchOneNode( msgid, sWatchPath );
			break;
		}
		case MsgQueryInfo:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			string sWatchPath = new string(System.Text.Encoding.UTF8.GetChars(msgbody, offset, msgbody.Length-offset) );
			UTILS.Log( string.Format( "QueryInfo msgid:{0}", msgid )  );
			_MessageQueryInfo( msgid, sWatchPath );
			break;
		}
		case MsgDebugFlag:
		{
			// A single byte follows the command, and any nonzero value turns bTest on.
			byte	debugflag = msgbody[offset];
			UTILS.Log( string.Format( "DebugFlag:{0}", debugflag ) );
			bTest = debugflag != 0;
			break;
		}
		case MsgClickNode:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			string sWatchPath = new string(System.Text.Encoding.UTF8.GetChars(msgbody, offset, msgbody.Length-offset) );
			UTILS.Log( sWatchPath, msgbody );
			_MessageClickUIObject( msgid, sWatchPath );
			break;
		}
		case MsgWatchSelf:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			// WatchSelf carries one extra byte after the msgid, which is skipped before the path.
			offset+=1;
			string sWatchPath = new string(System.Text.Encoding.UTF8.GetChars(msgbody, offset, msgbody.Length-offset) );
			_handleWatchSelf( msgid, sWatchPath );
			break;
		}
		case MsgWatchState:
		{
			short	msgid = UTILS.GetShort_C( msgbody,offset);offset+=2;
			string sWatchPath = new string(System.Text.Encoding.UTF8.GetChars(msgbody, offset, msgbody.Length-offset) );
			UTILS.Log( string.Format( "msgid:{0},ory:{1}", msgid, sWatchPath ) );
			_MessageSendWatchState( msgid, sWatchPath );
			break;
		}

		default:
		{
			UTILS.Log( "Message xxx recv not defined! "+ cmd );
			break;
		}
			
		}

	}
	/// <summary>
	/// Payload is the command, a msgtype byte and a string. The offset starts at 6, reaches 8 after
	/// the command and 9 after the byte, and the length at offset 2 is the final offset minus 6.
	/// </summary>
	void _mHelloMessage(short cmd, byte msgtype, string data)
	{
		byte[] 	buff = mCachedBuffer;
		int offset = _mHeadLen;
		
		offset = UTILS.SetShort_C(buff,offset, cmd); 
		offset = UTILS.SetByte(buff,offset, msgtype); 
		offset = UTILS.SetString(buff,offset, data);
		UTILS.SetLong_C(buff, 2, offset-_mHeadLen ); 
		mJFSocket.SendMessage(buff,offset);
	}
    /// <summary>
    /// Same as the overload above, but writes a version short between msgtype and the string.
    /// </summary>
    void _mHelloMessage(short cmd, byte msgtype, short version, string data)
    {
        byte[] buff = mCachedBuffer;
        int offset = _mHeadLen;

        offset = UTILS.SetShort_C(buff, offset, cmd);
        offset = UTILS.SetByte(buff, offset, msgtype);
        offset = UTILS.SetShort_C(buff, offset, version);
        offset = UTILS.SetString(buff, offset, data);
        UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
        mJFSocket.SendMessage(buff, offset);
    }
	void _MessageSendHello()
	{
        UTILS.Log("Hello Signal: " + Application.unityVersion);
        // The hello carries the Unity version string with msgtype 4.
        _mHelloMessage(MsgHello, 4, Application.unityVersion);
	}

	void _MessageSendLevelInfo()
	{
		// Uses the same brace syntax that _mParseNodePath reads, e.g. "{Level=Menu}".
		string levelInfo = "{Level=" + Application.loadedLevelName + "}";
		UTILS.Log("Send Hi To The Client..." + levelInfo);
		
		_mHelloMessage(MsgLevelInfo, 4, gVersion , levelInfo);
	}
	
	/// <summary>
	/// Reports a click with its coordinates exactly as received (y from the top) and the
	/// description of the object found there.
	/// </summary>
	void MessageClickScreenObjectPath(short xs,short ys,string objInfo)
	{
		byte[] 	buff = mCachedBuffer;
		int offset = _mHeadLen;
		
		offset = UTILS.SetShort_C(buff,offset, MsgClickScreenObjectPath); 
		offset = UTILS.SetByte(buff,offset, 4); 
		offset = UTILS.SetShort_C(buff,offset, xs); 
		offset = UTILS.SetShort_C(buff,offset, ys); 
		offset = UTILS.SetString(buff,offset, objInfo);
		UTILS.SetLong_C(buff, 2, offset-_mHeadLen ); 
		UTILS.Log(string.Format("[MessageClickScreenObjectPath]| info {0} | x {1} | y {2} |", objInfo, xs, ys));
		mJFSocket.SendMessage(buff,offset);
	}
	/// <summary>
	/// Registers a one-shot watch. Level, tag and name come from _mParseNodePath and index from
	/// _mGetNodeParam. The msgid is stored under mWatchList[level][key], and the level's table is
	/// created on first use. For example, "{Level=Menu,tag=UI,name=Start,index=2}" gives the key
	/// "Start#UI#2", and without an index it gives "Start#UI#". An empty Level and an existing key
	/// are rejected, and a MsgWatchNodeReturn reply is always sent, with flag 1 only on success.
	/// </summary>
	void _mWatchOneNode(short msgid, string sNodePath)
	{
		Dictionary<string, long> taglist;
		string level;
		string nodetag;
		string sRetValue;
		byte[] 	buff = mCachedBuffer;
		byte 	successflag = 0;
		
		UTILS.Log(string.Format("WatchNode( string path = {0} )" , sNodePath) );
		
		string[] arrList =_mParseNodePath(sNodePath);
		level = arrList[0];nodetag = arrList[1];
		string nodename = arrList[2];
		string nodeidx = _mGetNodeParam(sNodePath, "index");
		
		//path is null, clear listothers request
		if(level.Trim()==string.Empty)
		{
			UTILS.Log(string.Format("Can not use a empty as path ! data: '{0}'",sNodePath ));
			sRetValue = "[Failed!WatchNode::Empty Not Accepted.]";
		}
		else
		{
			//get the list of the owner
			if (mWatchList.ContainsKey(level) )
			{
				taglist = mWatchList[level];
			}
			else
			{
				taglist = new Dictionary<string, long>();
				mWatchList[level] = taglist;
			}
			//duplicated path to the same owner is not accept
			string sNodeDataPart = nodename + "#" + nodetag + "#" + nodeidx;
			if (taglist.ContainsKey(sNodeDataPart) )
			{
				UTILS.Log("[Failed!WatchNode::Path already watched by msgid:" + taglist[sNodeDataPart]);
				// The reply names the msgid that already holds the key.
				sRetValue = "[Failed!WatchNode::Path already watched by msgid:" + taglist[sNodeDataPart];
			}
			else
			{
				taglist[sNodeDataPart] = msgid;
				successflag = 1;
				sRetValue ="[Success]";
			}
		}
		
		int length = _MessageWatchReturn(buff, MsgWatchNodeReturn, msgid, successflag, sRetValue);
		mJFSocket.SendMessage(buff,length);
	}
	/// <summary>
	/// Removes the watch with the same key that _mWatchOneNode builds and answers with
	/// MsgUnwatchNodeReturn. The three failures are an empty Level, an unknown level and an unknown
	/// key. The level's table stays even when it becomes empty, and _PushWatchList skips empty
	/// tables.
	/// </summary>
	void _mUnwatchOneNode( short msgid, string sNodePath)
	{
		Dictionary<string, long> taglist;
		string level;
		string nodetag;
		string sRetValue;
		byte[] 	buff = mCachedBuffer;
		byte 	successflag = 0;
		UTILS.Log(string.Format("UnwatchNode( string path = {0} )" , sNodePath) );
		
		string[] arrList =_mParseNodePath(sNodePath);
		level = arrList[0];nodetag = arrList[1];
		string nodename = arrList[2];
		string nodeidx = _mGetNodeParam(sNodePath, "index");
		
		if(level.Trim()==string.Empty)
		{
			UTILS.Log(string.Format("Can not use a empty as path ! data: '{0}'",sNodePath ));
			sRetValue = "[Failed!UnwatchNode::Empty Not Accepted.]";
		}
		else if (mWatchList.ContainsKey(level) )
		{
			taglist = mWatchList[level];
			string sNodeDataPart = nodename + "#" + nodetag + "#" + nodeidx;
			if (taglist.ContainsKey(sNodeDataPart) )
			{
				taglist.Remove(sNodeDataPart);
				sRetValue = "[Success]";
				successflag = 1;
			}
			else
			{
				UTILS.Log("Request to remove not exist path:" + nodetag);
				sRetValue = "[Failed!UnwatchNode::Path not exist,can not remove!]";
			}
		}
		else
		{
			UTILS.Log(string.Format("Request to remove path from not exist level:{0}", level));
			sRetValue = "[Failed!UnwatchNode::Level not exist,can not remove!]";
		}
		int length = _MessageWatchReturn(buff, MsgUnwatchNodeReturn, msgid, successflag, sRetValue);
		mJFSocket.SendMessage(buff,length);
		
	}
	void _MessageSendWatchState(short msgid, string sNodePath)
	{
		byte[] 	buff = mCachedBuffer;
		
		// The fps value is not formatted here, e.g. "RecvFrameRate:59.88". Unlike the watch
		// replies, this reply has no success byte.
		string buffer = "RecvFrameRate:" + fps;
		int offset = _mHeadLen;
		offset = UTILS.SetShort_C(buff, offset, MsgWatchState);
		offset = UTILS.SetShort_C(buff, offset, msgid);
		offset = UTILS.SetString(buff, offset, buffer);
		UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
		
		mJFSocket.SendMessage(buff,offset);
		
	}
	void _MessageQueryInfo(short msgid, string sNodePath)
	{
		byte[] 	buff = mCachedBuffer;
		string ret = string.Empty;
		// The msgid chooses the query. Any other msgid leaves ret empty, so the reply carries an
		// empty string.
		switch(msgid)
		{
		case QueryGameObjects:
			_mWatchGameObjectInfo(ref ret);
			break;
		case QueryFrameRate:
			// Formatted to one decimal, so 59.88 is sent as "RecvFrameRate:59.9".
			ret = string.Format("RecvFrameRate:{0:0.0}", fps);
			break;
		case QueryColliderRects:
			ret = _mGetVisibleColliderRects();
			break;
		case QueryPartialList:
			ret = _mWatchPartialGameObjectList(sNodePath);
			break;
		}
		int offset = _mHeadLen;
		offset = UTILS.SetShort_C(buff, offset, MsgQueryInfo);
		offset = UTILS.SetShort_C(buff, offset, msgid);
		offset = UTILS.SetString(buff, offset, ret);
		UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
		mJFSocket.SendMessage(buff, offset);
	}
	//give each name an order id, and an index when the name repeats
	string _mGetNameID(string name)
	{
		uint index;
		uint order;
		if (tagPathCount.ContainsKey(name))
		{
			// Example, starting from an empty table. The siblings Button, Label, Button get "0"
			// (stored as 1), "1" (stored as 65537) and "0_1" (stored as 2). After
			// _mResetNameCounters, Button holds 0, so the next Button seen returns "0" again.
			uint value = tagPathCount[name];
			index = value & NameIndexMask;
			tagPathCount[name] = tagPathCount[name] + 1u;
			order = value >> 16;
		}
		else
		{
			index = 0u;
			order = (uint)tagPathCount.Count;
			// The order is the dictionary size at first sight, so ids depend on every name ever
			// seen, not just the current siblings; names are never removed.
			// This first sighting counts as one, so the next sibling of the name gets index 1.
			tagPathCount.Add(name, (order << 16) + 1u);
		}
		// An index suffix appears only for a repeat within the current sibling scan.
		if (index > 0u)
		{
			return string.Empty + order + "_" + index;
		}
		return order.ToString();
	}
	/// <summary>
	/// Returns "{start,key,key...}", listing tagPathCount keys from position start in the
	/// dictionary's enumeration order. A path that is not a number starts at 0, and a number n
	/// starts at n+1: "4" gives "{5,...}".
	/// </summary>
	string _mWatchPartialGameObjectList(string sNodePath)
	{
		int x;
		if( !int.TryParse( sNodePath, out x) )
		{
			x=0;
		}
		else
		{
			x+=1;
		}
		List<string> key = new List<string>(tagPathCount.Keys);
		
		string ret = "{" + x.ToString();
		for (int i = x; i<key.Count;i++ )
		{
			ret = ret + "," + key[i];
		}
		ret += "}";
		return ret;
	}
	/// <summary>
	/// Clears the low 16-bit sibling counters and keeps the order ids. Each sibling scan then
	/// numbers repeats from zero while ids stay stable.
	/// </summary>
	void _mResetNameCounters()
	{
		List<string> key = new List<string>(tagPathCount.Keys);
		for (int i = 0; i < key.Count; i++)
		{
			tagPathCount[key[i]] = tagPathCount[key[i]] & NameOrderMask;
		}
	}
	string _mGetScreenRectString(GameObject node)
	{
		int left, top, right, bottom;
		_mGetScreenRect(node, out left, out top, out right, out bottom);
		return string.Format("{0},{1},{2},{3}", left, top, right, bottom);
	}
	/// <summary>
	/// All four values stay -1 when the node has no collider. Otherwise the bounds corners are
	/// projected through _mGetNearestCamera and y is flipped to count from the top. For example,
	/// with Screen.height 1080 and max.y 700.4, top = round(379.6) = 380; with min.y 600.5, bottom
	/// = 479.5, which rounds away from zero to 480.
	/// </summary>
	void _mGetScreenRect(GameObject node, out int left, out int top, out int right, out int bottom)
	{
		left = top = right = bottom = -1;
		if (node.collider == null)
		{
			return;
		}
		Camera ncamera = _mGetNearestCamera(node);
		Bounds collider_bound = node.collider.bounds;
		Vector3 cameraMaxPos = ncamera.WorldToScreenPoint(collider_bound.max);
		Vector3 cameraMinPos = ncamera.WorldToScreenPoint(collider_bound.min);
		left = (int)Math.Round(cameraMinPos.x, MidpointRounding.AwayFromZero);
		top = (int)Math.Round(Screen.height - cameraMaxPos.y, MidpointRounding.AwayFromZero);
		right = (int)Math.Round(cameraMaxPos.x, MidpointRounding.AwayFromZero);
		bottom = (int)Math.Round(Screen.height - cameraMinPos.y, MidpointRounding.AwayFromZero);
	}
	/// <summary>
	/// Appends "{depth,id,left,top,right,bottom,childId...}" for node and then recurses over the
	/// children in order. The child ids are collected before recursing because each recursive call
	/// resets the counters and hands out ids again, so recomputing them afterwards would give
	/// different values.
	/// </summary>
	void _mDumpTransformTree(int depth, string nodeid, Transform node, ref string ret)
	{
		List<string> childIds = new List<string>();
		ret = ret + "{" + depth + "," + nodeid + "," + _mGetScreenRectString(node.gameObject);
		_mResetNameCounters();
		childIds.Clear();
		for (int i = 0; i < node.childCount; i++)
		{
			GameObject child = node.GetChild(i).gameObject;
			string childId = _mGetNameID(child.name);
			ret = ret + "," + childId;
			childIds.Add(childId);
		}
		ret = ret + "}";
		for (int i = 0; i < node.childCount; i++)
		{
			_mDumpTransformTree(depth + 1, childIds[i], node.GetChild(i), ref ret);
		}
	}
	/// <summary>
	/// Refills RootobjList with the distinct root of every scene object. The Contains check is a
	/// linear search of the list.
	/// </summary>
	void _mFlushRootObjCache()
	{
		RootobjList.Clear();
		foreach (GameObject obj in UnityEngine.Object.FindSceneObjectsOfType(typeof(GameObject)) as GameObject[])
		{
			GameObject root = obj.transform.root.gameObject;
			if (!RootobjList.Contains(root))
			{
				RootobjList.Add(root);
				UTILS.Log("Scene ROOT Info:[" + root.name + "]");
			}
		}
	}
	/// <summary>
	/// Returns "{path,left,top,right,bottom}" for each collider whose rect has positive size and
	/// lies inside the screen. Edges equal to the screen size fail: on a 1920-wide screen, right =
	/// 1920 is excluded and only logged.
	/// </summary>
	string _mGetVisibleColliderRects()
	{
		string ret = string.Empty;
		GameObject obj;
		int left, top, right, bottom;
		foreach (Collider col in UnityEngine.Object.FindSceneObjectsOfType(typeof(Collider)) as Collider[])
		{
			obj = col.gameObject;
			if (obj)
			{
				_mGetScreenRect(obj, out left, out top, out right, out bottom);
				string rect = string.Empty + left + "," + top + "," + right + "," + bottom;
				if (left < right && top < bottom && left < Screen.width && left >= 0 && right < Screen.width && right >= 0
					&& top < Screen.height && top >= 0 && bottom < Screen.height && bottom >= 0)
				{
					string path = _mGetPathAddress(obj);
					ret = ret + "{" + path + "," + rect + "}";
				}
				else
				{
					UTILS.Log("Collider out of screen:", "[" + rect + "]");
				}
			}
		}
		return ret;
	}
	/// <summary>
	/// After a total count, writes one "[i]name#tag" line per active object, where i is the
	/// position in the full list, inactive objects included. Lines stop after 19999 active objects,
	/// while the active and inactive counts keep going to the end.
	/// </summary>
	void _mWatchGameObjectInfo(ref string ret)
	{
		GameObject[] SceneObjectList = UnityEngine.Object.FindSceneObjectsOfType(typeof(GameObject)) as GameObject[];
		ret = string.Format("Total Object:{0}" , SceneObjectList.Length);
		ret = ret + "\n";
		int activeCount = 0;
		int inactiveCount = 0;
		for(int i=0; i<SceneObjectList.Length; i++)
		{
			GameObject obj = SceneObjectList[i];
			if (obj.activeInHierarchy)
			{
				activeCount++;
				if (activeCount < 20000)
				{
					ret = ret + string.Format("[{0}]{1}#{2}\n", i, obj.name, obj.tag);
				}
			}
			else
			{
				inactiveCount++;
			}
		}
		ret = ret + "\nActive:" + activeCount + " Inactive:" + inactiveCount;
	}
	/// <summary>
	/// Only a level key already in mWatchList is checked. One MsgWatchTriggered message is sent per
	/// msgid, then every marked entry is removed so each watch fires once. Removal walks a copy of
	/// the keys because a Dictionary cannot be changed while it is being enumerated.
	/// </summary>
	void _PushWatchList(string current)
	{
		if (mWatchList.ContainsKey(current))
		{
			Dictionary<string, long> taglist;
			Dictionary<Int16,string> triggeredList= new Dictionary<Int16,string>();
			taglist = mWatchList[current];
			if( taglist.Count >0)
			{
				// Fills triggeredList with msgid to match text for watches found this tick, tagging
				// those entries with WatchTriggeredMark.
				_parseOwnerTagToRealInstance(ref taglist, ref triggeredList);
				if(triggeredList.Count>0)
				{
					foreach(KeyValuePair<Int16,string>  kvpair in triggeredList)
					{
						_mSendWatchTriggered(kvpair.Key,kvpair.Value);
					}
					
					List<string> key = new List<string>(taglist.Keys);
					
					for (int i=0; i<key.Count;i++)
					{
						if ((taglist[key[i]] & WatchTriggeredMark )!=0 )
						{
							taglist.Remove(key[i]);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Splits each key back into name, tag and index. Without an index, GameObject.Find(name)
	/// decides, and the tag is only reported, not matched. With an index, objects are scanned in
	/// FindObjectsOfType order, and the watch fires on the zero-based index-th object whose name
	/// matches and whose tag matches (an empty tag or "*" matches any tag). For example, index 2
	/// needs the third match. Watches sharing a msgid are merged: the first adds
	/// "{Level=..,tag=..,name=..}" and later ones append "{tag=..,name=..}".
	/// </summary>
	void _parseOwnerTagToRealInstance(ref Dictionary<string, long> taglist, ref Dictionary<Int16,string> triggeredList)
	{
		if(taglist.Count==0)
		{
			return;
		}
		string nodename;
		string nodetag;
		int instanceidx;
		string posstr;
		string posstr2;
		short msgid;
		GameObject[] 	SceneObjectList =null;
		char[] container_splitMark = {'#'};
		List<string> key = new List<string>(taglist.Keys);
		for (int i=0; i<key.Count;i++ )
		{
			string[] paramList = key[i].Split( container_splitMark );
			nodename = paramList[0];
			nodetag = paramList[1];
			instanceidx = -1;
			posstr = paramList[2];
			if(posstr.Length >0)
			{
				// A non-numeric index never matches.
				if( !int.TryParse( posstr, out instanceidx ) )
					continue;
			}
			// The cast back to short drops WatchTriggeredMark.
			msgid = (short)taglist[key[i]];
			
			if(instanceidx == -1)
			{
				GameObject objOne = GameObject.Find(nodename);
				if(objOne!=null)
				{
					taglist[key[i]] = taglist[key[i]] | WatchTriggeredMark;
					UTILS.Log("Instance Matched To Run!");
					posstr2 = instanceidx == -1 ? string.Empty : ",index=" + instanceidx;
					if (triggeredList.ContainsKey(msgid))
					{
						UTILS.Log("Append to triggered message!");
						triggeredList[msgid] = triggeredList[msgid] + "{tag=" + nodetag + ",name=" + objOne.name + posstr2 + "}";
					}
					else
					{
						triggeredList[msgid] = "{Level=" + Application.loadedLevelName + ",tag=" + nodetag + ",name=" + objOne.name + posstr2 + "}";
						UTILS.Log(string.Format("Triggered watch path:{0}", key[i]));
					}
				}
			}
			else
			{
				///get all the rootObject in current live level
				if(SceneObjectList==null)
				{
					// Fetched at most once per call and only if some key has an index.
					SceneObjectList = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
				}
				int nCurInstance = -1;
				for (int  j=0; j<SceneObjectList.Length; j++)
				{
					GameObject objNode = SceneObjectList[j];
					//demand path empty or exactly same
					bool nodetag_conflag = (nodetag.Length>0 && !nodetag.Equals("*") );

					if( objNode.name.Equals(nodename) )
					{
						if(!nodetag_conflag || nodetag.Equals( objNode.tag ))
						{
							nCurInstance++;
							// Matches before the requested index are counted and skipped.
							if(nCurInstance<instanceidx)
							{
								continue;
							}
							taglist[key[i]] = taglist[key[i]] | WatchTriggeredMark;
							UTILS.Log("Instance Matched To Run!");
							posstr2 = instanceidx == -1 ? string.Empty : ",index=" + instanceidx;
							if (triggeredList.ContainsKey(msgid))
							{
								UTILS.Log("Append to triggered message!");
								triggeredList[msgid] = triggeredList[msgid] + "{tag=" + nodetag + ",name=" + objNode.name + posstr2 + "}";
							}
							else
							{
								triggeredList[msgid] = "{Level=" + Application.loadedLevelName + ",tag=" + nodetag + ",name=" + objNode.name + posstr2 + "}";
							}
							break;
						}
					}
				}
				
			}
		}
	}
	void _mSendWatchTriggered(short msgid, string sNodePath)
	{
		byte[] 	buff = mCachedBuffer;
		int offset = _mHeadLen;
		offset = UTILS.SetShort_C(buff, offset, MsgWatchTriggered);
		offset = UTILS.SetShort_C(buff, offset, msgid);
		offset = UTILS.SetString(buff, offset, sNodePath);
		UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
		mJFSocket.SendMessage(buff, offset);
	}
	void mWatchOneMessage(short msgid, string sNodePath)
	{
	}
	
	/////////////////////////////////////IO API///////////////////////////////////////
	int _MessageWatchReturn(byte[] buff, short cmd, short msgid, byte successflag, string data)
    {
        int offset = _mHeadLen;
        offset = UTILS.SetShort_C(buff, offset, cmd);
        offset = UTILS.SetShort_C(buff, offset, msgid);
        offset = UTILS.SetByte(buff, offset, successflag);
        offset = UTILS.SetString(buff, offset, data);
        UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
        return offset;
    }
	void _MessageClickUIObject(short msgid, string sNodePath)
	{
		byte[] 	buff = mCachedBuffer;
		// The builder returns 0 when the level does not match, and in that case no reply is sent.
		int length = _MessageClickPosition(buff, msgid, sNodePath);
		if (length > 0)
		{
			mJFSocket.SendMessage(buff, length);
		}
	}
	void _handleWatchSelf(short msgid, string sWatchPath)
	{
		byte[] 	buff = mCachedBuffer;
		int length = _MessageDisplayUIDetails(buff, msgid, sWatchPath);
		mJFSocket.SendMessage(buff,length);
	}
    void _HandlerClickTagMessage(short xs, short ys)
	{
		UTILS.Log("Click Position " + xs + " , " + ys);
		Vector3 	hit = Vector3.zero;
		Camera 		cam;
		// The incoming y counts from the top and Unity screen space counts from the bottom: with
		// height 1080, ys 100 becomes 980. A physics hit is tried first and then a GUIElement; if
		// neither is found, nothing is sent.
		Vector2 	screenpos= new Vector2(xs,Screen.height-ys);
		
		GameObject objNode = GetTopHitNode(screenpos,out hit,out cam);
		string 	ret = string.Empty;	
		if(objNode!=null)
		{
			UTILS.Log("Hit Obj Found!");
			
			ret= _getNodeStringExtendPos( objNode,screenpos,hit,cam );
	      	MessageClickScreenObjectPath(xs, ys, ret);
		}
		else
		{
			GUIElement element = GetGUIElement(screenpos);
			if (element != null) 
			{ 
				ret = _getOneGUIElementString( element );
		       	MessageClickScreenObjectPath(xs, ys, ret);
				UTILS.Log("Touch in GUIElement:" + element.name ); 
			} 
			else
			{
				UTILS.Log("Root Object is null!"); 
			}
		} 
	}
	string _getNodeString(GameObject node)
	{
		string ret;
		int instanceidx = _mGetTagIndex( node );
		
		// The index suffix appears only when _mGetTagIndex returns 0 or more.
		string nodeInstanceIdx = instanceidx<0?string.Empty:",index="+instanceidx;
		UTILS.Log("GetTagName : " + nodeInstanceIdx);

		ret = "{Level=" + Application.loadedLevelName +",tag=" + node.tag + ",name=" + node.name + nodeInstanceIdx
						+"}";
		
		return ret;	
	}
	string _mGetGameObjectString(GameObject node)
	{
		return "{tag=" + node.tag + ",name=" + node.name + "}";
	}
	/// <summary>
	/// Finds node's zero-based position among objects with the same name in its tag's list (or in
	/// all objects when the tag is empty or "*"), counting from the end of the list. Example: the
	/// list [A, x, x] with node as the last x gives 0, and the other x gives 1. Returns -1 when the
	/// list has at most one object or only node has its name, so an index appears only when it
	/// tells objects apart.
	/// </summary>
	int _mGetTagIndex(GameObject node)
	{
		GameObject[] objList;
		int ret = -1;
		if (!node.tag.Equals("*") && !node.tag.Equals(string.Empty))
		{
			objList = GameObject.FindGameObjectsWithTag(node.tag);
		}
		else
		{
			objList = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		}
		if (objList.Length <= 1)
		{
			UTILS.Log("Tag Object Count:" + objList.Length);
			return -1;
		}
		int sameNameCount = -1;
		for (int i = objList.Length - 1; i >= 0; i--)
		{
			if (node.name.Equals(objList[i].name))
			{
				sameNameCount++;
				if (node.GetInstanceID() == objList[i].GetInstanceID())
				{
					ret = sameNameCount;
				}
			}
		}
		UTILS.Log("Searched Object Count:" + objList.Length);
		if (node.transform.parent)
		{
			UTILS.Log("Parent:" + node.transform.parent.gameObject.name);
		}
		if (node.transform.root)
		{
			if (node.transform.root.gameObject.GetInstanceID() == node.GetInstanceID())
			{
				UTILS.Log("Node is root!");
			}
			else
			{
				// Builds the indexed path and the name path for logging only.
				GameObject obj = node;
				string indexedPath = string.Empty;
				string namePath = string.Empty;
				GameObject parent;
				for (; obj; obj = parent)
				{
					indexedPath = _mGetIndexedName(obj) + "/" + indexedPath;
					namePath = obj.transform.name + "/" + namePath;
					parent = !obj.transform.parent ? null : obj.transform.parent.gameObject;
				}
				UTILS.Log("Path:[" + indexedPath + "]");
				UTILS.Log("NamePath:[" + namePath + "]");
			}
		}
		if (sameNameCount == 0)
		{
			return -1;
		}
		return ret;
	}
	/// <summary>
	/// Returns "name[i]" when siblings share the name, with i counted from zero in child order.
	/// Returns the plain name when the name is unique or the node has no parent.
	/// </summary>
	string _mGetIndexedName(GameObject node)
	{
		int myIndex = -1;
		int count = 0;
		Transform parent = node.transform.parent;
		if (parent)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				if (child.gameObject.name.Equals(node.name))
				{
					count++;
					if (child.GetInstanceID() == node.transform.GetInstanceID())
					{
						myIndex = count - 1;
					}
				}
			}
		}
		if (count <= 1)
		{
			return node.name;
		}
		if (myIndex >= 0)
		{
			return node.name + "[" + myIndex + "]";
		}
		UTILS.Log("Index of node not found!");
		return node.name;
	}
	/// <summary>
	/// Reverses _mGetTagIndex: same list choice and same counting from the end, so an index it
	/// reported finds the same object. A negative index falls back to GameObject.Find.
	/// </summary>
	GameObject _mGetGameObjectAddr(string name, string tag, int instanceidx)
	{
		if (instanceidx < 0)
		{
			return GameObject.Find(name);
		}
		GameObject[] objList;
		if (!tag.Equals("*") && !tag.Equals(string.Empty))
		{
			objList = GameObject.FindGameObjectsWithTag(tag);
		}
		else
		{
			objList = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		}
		int count = -1;
		for (int i = objList.Length - 1; i >= 0; i--)
		{
			if (name.Equals(objList[i].name))
			{
				count++;
				if (count == instanceidx)
				{
					return objList[i];
				}
			}
		}
		return null;
	}
	//when gameobjet not specified with index we need add index to path
	//because gameobject on raypath can't recognize by gui system
	string _getNodeStringExtendPos(GameObject node, Vector2 bkscreen, Vector3 bkhitPos,  Camera bkcamera)
	{
		string nodeInstanceIdx;
		string ret;
		int instanceidx;
		string nodePath;
		
		// ncamera is only logged; the rect and the fractions use the camera from the raycast.
		Camera ncamera = _mGetNearestCamera(node);
		UTILS.Log(string.Format("base camera:{0} ray camera:{1}",ncamera.name,bkcamera.name ) );
		
		Vector3 hitlocal = node.transform.InverseTransformPoint(bkhitPos);
		
	    float percentX,percentY;

		Bounds collider_bound = node.collider.bounds;
		Vector3 cameraMaxPos = bkcamera.WorldToScreenPoint(collider_bound.max);
		Vector3 cameraMinPos = bkcamera.WorldToScreenPoint(collider_bound.min);
		
		UTILS.Log(string.Format("hitlocl:x:{0} y:{1} z:{2}",hitlocal.x,hitlocal.y,hitlocal.z) );
		UTILS.Log(string.Format("hitpos:x:{0} y:{1} z:{2}",bkhitPos.x,bkhitPos.y,bkhitPos.z) );

		UTILS.Log(string.Format("backscreen:x:{0} y:{1} ",bkscreen.x,bkscreen.y) );
		Vector3 screenhit2 = bkcamera.WorldToScreenPoint( bkhitPos );
		UTILS.Log(string.Format("screenhit2(2):x:{0} y:{1} ",screenhit2.x,screenhit2.y) );
		Vector3 screenhit3 = bkcamera.WorldToScreenPoint( node.transform.TransformPoint(hitlocal));
		UTILS.Log(string.Format("screenhit3(3):x:{0} y:{1} ",screenhit3.x,screenhit3.y) );
		
		// Fraction of the collider's projected screen extent. For example, min.x 100, max.x 300
		// and a click at 150 give 0.25.
		percentX = ( bkscreen.x - cameraMinPos.x )/( cameraMaxPos.x- cameraMinPos.x);
		percentY = ( bkscreen.y - cameraMinPos.y )/( cameraMaxPos.y- cameraMinPos.y);

		instanceidx = _mGetTagIndex( node );
		
		nodeInstanceIdx = instanceidx<0?string.Empty:",index="+instanceidx;
		UTILS.Log("GetTagName : " + nodeInstanceIdx);
		// The tag field carries the id path from _mGetPathAddress, not the Unity tag.
		nodePath = _mGetPathAddress(node);
		
		if(this.bTest)
		{
			ret = "{Level=" + Application.loadedLevelName + ",tag=" + nodePath + ",name=" + node.name + nodeInstanceIdx
				+ ",X=" + hitlocal.x + ",Y=" + hitlocal.y + ",Z=" + hitlocal.z + "}";
		}
		else
		{
			ret = "{Level=" + Application.loadedLevelName + ",tag=" + nodePath + ",name=" + node.name + nodeInstanceIdx
				+ ",X=" + percentX + ",Y=" + percentY + "}";
		}
		
		return ret;	
	}
	string _mGetPathAddress(GameObject node)
	{
		string ret = string.Empty;
		Transform current = node.transform;
		// Walks upward, resetting the counters for each parent and prepending the id of the
		// current child. Example from an empty table, with root Canvas holding two Buttons and
		// node being the second: the children give "0" and then "0_1", so ret is "/0_1"; Canvas
		// then gets order 1, and the result is "1/0_1".
		for (; current.parent; current = current.parent)
		{
			_mResetNameCounters();
			for (int i = 0; i < current.parent.childCount; i++)
			{
				Transform child = current.parent.GetChild(i);
				string childId = _mGetNameID(child.gameObject.name);
				if (child.GetInstanceID() == current.GetInstanceID())
				{
					ret = "/" + childId + ret;
					break;
				}
			}
		}
		// After a reset, the root's id never carries an index suffix.
		_mResetNameCounters();
		ret = _mGetNameID(current.gameObject.name) + ret;
		return ret;
	}
	Bounds _mGetBounds(Transform node, Camera cam)
	{
		// Uses the collider bounds, then the renderer bounds, else a default zero-size Bounds.
		Collider col = node.collider;
		Bounds bound = new Bounds();
		if (col != null)
		{
			bound = col.bounds;
		}
		else
		{
			Renderer render = node.renderer;
			if (render != null)
			{
				bound = render.bounds;
			}
			else
			{
				UTILS.Log("No collider or renderer found!");
			}
		}
		return bound;
	}
	//there is no index param for guielement
	string _getOneGUIElementString(GUIElement node)
	{
		return "{Level=" + Application.loadedLevelName +",tag=" + node.tag + ",name=" + node.name +"}";
	}
	int _MessageDisplayUIDetails(byte[] buff, short msgid, string sNodePath)
	{
		int offset;
		byte successflag = 1;
		// On success the reply starts with the current level, e.g. "{Level=Menu}".
		string ret = "{Level=" + Application.loadedLevelName + "}";
		
		// A path with no name whose Level is AllLevels, such as {Level=AllLevels}, lists them all too.
		if (sNodePath.Trim() == string.Empty || sNodePath.Trim().Equals("AllLevels")
			|| (_mGetNodeParam(sNodePath, "Level").Equals("AllLevels") && _mGetNodeParam(sNodePath, "name") == string.Empty))
		{
			// Lists every scene object as "{tag=..,name=..}". The counter passes 20000 only after
			// the 20001st append, so up to 20001 entries are sent.
			UnityEngine.Object[] Allobj = UnityEngine.Object.FindSceneObjectsOfType(typeof(GameObject));
			int i=0;
			foreach (UnityEngine.Object objgo in Allobj )
			{
				if (objgo != this)
				{
					ret += _mGetGameObjectString((GameObject)objgo);
					i++;
					if(i>20000) break;
				}
			}
		}
		else
		{
			string[] nc = _mParseNodePath( sNodePath );
			string level = nc[0];
	        string nodetag = nc[1];
			string nodename = nc[2];
			int nodeidx = -1;
			string idxstr = _mGetNodeParam(sNodePath, "index");
			if (idxstr.Length > 0)
			{
				// int.Parse throws on an index that is not a number, so no reply is built for such
				// a path.
				nodeidx = int.Parse(idxstr);
			}
			
			// Unlike the click handler, this also accepts Level=AllLevels.
			if( Application.loadedLevelName != level && !level.Trim().Equals("AllLevels") )
			{
				UTILS.Log( "[Visual Objects are not match the current loaded level!]" , Application.loadedLevelName , level  );
				ret =  "[Visual Objects are not match the current loaded level:" + sNodePath + "]";
				successflag = 0;
			}
			else 
			{
				GameObject uirootobj = _mFindGameObject( nodename, nodetag, nodeidx );
				
				if(uirootobj!=null)
				{
					ret += _mGetGameObjectString(uirootobj);
				}
				else
				{
					ret = "[GameObject not found:" + sNodePath + "]";
					successflag = 0;
				}
			}
		}
		
		offset = _mHeadLen;
		offset = UTILS.SetShort_C(buff, offset, MsgWatchSelfReturn);
		offset = UTILS.SetShort_C(buff, offset, msgid);
		offset = UTILS.SetByte(buff, offset, successflag);
		offset = UTILS.SetString(buff, offset, ret);
		UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
		return offset;
	}
	/// <summary>
	/// Resolves the node and replies with MsgClickNodeReturn: a found flag, screen x and y (y from
	/// the top) and press and release flags. Returns 0, and nothing is sent, when Level is not
	/// exactly the loaded level. When the node is not found, or has no collider or camera, the
	/// reply still goes out with all flags and coordinates 0.
	/// </summary>
	int _MessageClickPosition(byte[] buff, short msgid, string sNodePath)
	{
		int offset;
		Camera ncamera;
		float posX = -1f;
		float posY = -1f;
		float posZ = -1f;
		GameObject node;
		int nodeidx = -1;
		short xs = 0;
		short ys = 0;
		byte pressflag = 0;
		byte releaseflag = 0;
		byte foundflag = 0;
		
		string[] nc = _mParseNodePath(sNodePath);
		string level = nc[0];
		string nodetag = nc[1];
		string nodename = nc[2];
		string xstr = _mGetNodeParam(sNodePath, "X");
		if (xstr.Length > 0)
		{
			posX = float.Parse(xstr);
		}
		string ystr = _mGetNodeParam(sNodePath, "Y");
		if (ystr.Length > 0)
		{
			posY = float.Parse(ystr);
		}
		string zstr = _mGetNodeParam(sNodePath, "Z");
		if (zstr.Length > 0)
		{
			posZ = float.Parse(zstr);
		}
		string idxstr = _mGetNodeParam(sNodePath, "index");
		if (idxstr.Length > 0)
		{
			nodeidx = int.Parse(idxstr);
		}
		UTILS.Log("[ClickNode]", level, nodetag, nodename);
		if (Application.loadedLevelName != level)
		{
			UTILS.Log("[Click node is not in the current loaded level!]", Application.loadedLevelName, level);
			return 0;
		}
		node = _mFindGameObject(nodename, nodetag, nodeidx);
		// A node with no collider can't be hit by a click, so it answers as not found.
		if (node != null && node.collider != null)
		{
			ncamera = _mGetNearestCamera(node);
			if (ncamera)
			{
				if (ncamera.gameObject)
				{
					UTILS.Log(ncamera.gameObject.name);
				}
				else
				{
					UTILS.Log("[Camera without GameObject:" + ncamera.name + "]");
				}
				Vector3 screenPos;
				// In debug mode, any given X, Y or Z is read as a local point on the node.
				// Otherwise X and Y are fractions of the world collider bounds: with bounds x from
				// 2 to 6, posX 0.25 gives x = 3, and z is 0. With neither, the bounds center is
				// used.
				if (bTest && (posX != -1f || posY != -1f || posZ != -1f))
				{
					Vector3 worldPos = node.transform.TransformPoint(posX, posY, posZ);
					screenPos = ncamera.WorldToScreenPoint(worldPos);
				}
				else if (!bTest && posX >= 0f && posY >= 0f)
				{
					Bounds collider_bound = node.collider.bounds;
					Vector3 worldPos = new Vector3(posX * (collider_bound.max.x - collider_bound.min.x) + collider_bound.min.x,
						posY * (collider_bound.max.y - collider_bound.min.y) + collider_bound.min.y);
					screenPos = ncamera.WorldToScreenPoint(worldPos);
				}
				else
				{
					screenPos = ncamera.WorldToScreenPoint(node.collider.bounds.center);
				}
				xs = (short)Math.Round(screenPos.x, MidpointRounding.AwayFromZero);
				// Flipped so that y counts from the top, matching the incoming click messages.
				ys = (short)Math.Round(Screen.height - screenPos.y, MidpointRounding.AwayFromZero);
				pressflag = 1;
				releaseflag = 1;
				foundflag = 1;
			}
		}
		offset = _mHeadLen;
		offset = UTILS.SetShort_C(buff, offset, MsgClickNodeReturn);
		offset = UTILS.SetShort_C(buff, offset, msgid);
		offset = UTILS.SetByte(buff, offset, foundflag);
		offset = UTILS.SetShort_C(buff, offset, xs);
		offset = UTILS.SetShort_C(buff, offset, ys);
		offset = UTILS.SetByte(buff, offset, pressflag);
		offset = UTILS.SetByte(buff, offset, releaseflag);
		UTILS.SetLong_C(buff, 2, offset - _mHeadLen);
		return offset;
	}
	/// <summary>
	/// Sorts in place by ascending depth, swapping out-of-order pairs; callers scan from the end so
	/// the highest depth comes first.
	/// </summary>
	void SortByDepth(ref Camera[] cameras)
	{
		for (int i = 0; i < cameras.Length - 1; i++)
		{
			for (int j = i + 1; j < cameras.Length; j++)
			{
				if (cameras[i].depth > cameras[j].depth)
				{
					Camera tmp = cameras[j];
					cameras[j] = cameras[i];
					cameras[i] = tmp;
				}
			}
		}
	}
	/// <summary>
	/// Uses a camera on the node itself if it has one. Otherwise it takes the highest-depth camera
	/// whose frustum intersects the node's collider bounds, which needs a collider. Camera.main is
	/// the fallback.
	/// </summary>
	Camera _mGetNearestCamera(GameObject node)
	{
		if (node.camera)
		{
			UTILS.Log("Node has camera:" + node.camera.name);
			return node.camera;
		}
		UTILS.Log("Node has no camera, search all cameras");
		Camera[] cameras = Camera.allCameras;
		UTILS.Log("Camera Number: " + cameras.Length);
		SortByDepth(ref cameras);
		UTILS.Log("after sort Camera Number: " + cameras.Length);
		for (int c = cameras.Length - 1; c >= 0; c--)
		{
			Camera cam = cameras[c];
			UTILS.Log(string.Format("Sort Name:{0} depth:{1}    Enabled:{2}", cam.name, cam.depth, cam.enabled));
		}
		for (int c = cameras.Length - 1; c >= 0; c--)
		{
			Camera cam = cameras[c];
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
			if (GeometryUtility.TestPlanesAABB(planes, node.collider.bounds))
			{
				UTILS.Log(string.Format("Camera {0} sees the node", cam.name));
				return cam;
			}
		}
		UTILS.Log("No camera sees the node, use main camera");
		return Camera.main;
	}
	/// <summary>
	/// Looks the object up through _mGetGameObjectAddr; the tag index is computed only for logging.
	/// </summary>
	GameObject _mFindGameObject(string name, string tag, int instanceidx)
	{
		GameObject obj = _mGetGameObjectAddr(name, tag, instanceidx);
		if (obj == null)
		{
			UTILS.Log(string.Format("GameObject not found! name:{0} tag:{1} index:{2}", name, tag, instanceidx));
		}
		else
		{
			UTILS.Log(string.Format("GameObject found! name:{0} tag:{1} index:{2}", name, tag, instanceidx));
			int tagIndex = _mGetTagIndex(obj);
			UTILS.Log(string.Format("Tag index:{0}", tagIndex));
		}
		return obj;
	}
	/// <summary>
	/// Splits the path on braces and commas, then each part on '='. Returns the value of the first
	/// key that matches exactly (case-sensitive and untrimmed), else empty. For example, "index" in
	/// "{Level=Menu,name=Start,index=2}" gives "2". A part with no '=' or more than one is logged
	/// and skipped.
	/// </summary>
	string _mGetNodeParam(string sNodePath, string paramName)
	{
		char[] splitMark = {'{', ',', '}'};
		string ret = string.Empty;
		string[] parts = sNodePath.Split(splitMark);
		foreach (string part in parts)
		{
			if (part.Trim() == string.Empty)
			{
				continue;
			}
			char[] equalMark = {'='};
			string[] pair = part.Split(equalMark);
			if (pair.Length == 2)
			{
				if (pair[0].Equals(paramName))
				{
					ret = pair[1];
					break;
				}
			}
			else
			{
				string detail = string.Empty;
				foreach (string item in pair)
				{
					detail = detail + "|" + item;
				}
				UTILS.Log("Invalid param in path:" + sNodePath + " detail:" + detail);
			}
		}
		return ret;
	}
	/// <summary>
	/// Returns [Level, tag, name], with empty strings for missing keys. A repeated key overwrites
	/// the earlier value here, whereas _mGetNodeParam keeps the first.
	/// </summary>
	string[] _mParseNodePath(string sNodePath)
	{
		char[] splitMark = {'{', ',', '}'};
		string[] ret = new string[] { string.Empty, string.Empty, string.Empty };
		UTILS.Log("_mParseNodePath:", sNodePath);
		string[] parts = sNodePath.Split(splitMark);
		foreach (string part in parts)
		{
			if (part.Trim() == string.Empty)
			{
				continue;
			}
			char[] equalMark = {'='};
			string[] pair = part.Split(equalMark);
			if (pair.Length == 2)
			{
				if (pair[0].Equals("Level"))
				{
					ret[0] = pair[1];
				}
				else if (pair[0].Equals("tag"))
				{
					ret[1] = pair[1];
				}
				else if (pair[0].Equals("name"))
				{
					ret[2] = pair[1];
				}
			}
			else
			{
				string detail = string.Empty;
				foreach (string item in pair)
				{
					detail = detail + "|" + item;
				}
				UTILS.Log("Invalid param in path:" + sNodePath + " detail:" + detail);
			}
		}
		return ret;
	}
}
