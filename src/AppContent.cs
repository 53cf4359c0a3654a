/*
 * Holds static state shared by the chat screens. This includes the current chat target type and
 * its user, room or group, the playback flags, the image to enlarge, and a list of voice and image
 * messages kept so they can be found again by database id. Messages enter that list through
 * toCacheMessage. A tapped row looks its message up with getMsgByID, and clearMessageCache empties
 * the list. The file helpers read a whole file into bytes or into a Texture2D and return null if
 * anything throws. All fields are static, so a change made by one screen is seen at once by every
 * other.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using System.IO;
using gotye;
public class AppContent {

 		
	
	public static List<GotyeRoom> rooms;
	
	public static int searchType = 0;//0显示全部房间,1搜索房间

	public static int userIntoFrom = 0;//0是通讯录，1是对话消息列表

	public static int groupInfoFrom = 0;//0是房间列表，1是对话列表，2是群信息，3是组件列表

	/// <summary>
	/// Decides whether the send, talk and history calls in ChatLogin and VoiceSelector use user,
	/// room or group; ChatLogin sets it to room once it has picked a room to enter.
	/// </summary>
	public static GotyeChatTargetType chatPageNowType;

	public static GotyeUser user;

	public static bool isFromSession = false;

	public static GotyeRoom room;
	
	public static GotyeGroup group;

	public static List<GotyeChatTarget> sessions;

	public static List<GotyeNotify> notifies;
	
	public static string toShowUserInfo;
	
	public static long toShowGroupInfo;

    // 正在播放的语音
    public static long playingID = 0;//正在播放的语音

    /// <summary>
    /// Lets a row's name be turned back into its message; entries stay until clearMessageCache is
    /// called.
    /// </summary>
    private static List<GotyeMessage> cacheMessage = new List<GotyeMessage>();
    //正在播放的信息是否是实时语音
    public static bool isRealPlaying = false;
    //需要显示大图的信息

    public static GotyeMessage showImage; //需要显示的大图


    public static string  searchKey = string.Empty;

    /// <summary>
    /// A message the list already contains is skipped, so adding the same message twice leaves a
    /// single entry.
    /// </summary>
    public static void toCacheMessage(GotyeMessage message)
    {
        if (cacheMessage.Contains(message))
        {
            return;
        }
        cacheMessage.Add(message);
    }

    public static void clearMessageCache()
    {
        cacheMessage.Clear();
    }

    /// <summary>
    /// Scans the list in order and returns the first message whose DbId matches, or null when none
    /// does; if two cached messages share a DbId, the one added earlier is returned.
    /// </summary>
    public static GotyeMessage getMsgByID(long dbId)
    {
        foreach (GotyeMessage message in cacheMessage)
        {
            if (message.DbId == dbId)
            {
                return message;
            }
        }
        return null;
    }
    /// <summary>
    /// 从文件路径读取图片
    /// </summary>
    /// <returns>
    /// The texture from file.
    /// </returns>
    /// <param name='path'>
    /// Path.
    /// </param>
    public static Texture2D getTextureFromFile(string path)
    {
        // Any failure, such as a missing or unreadable path, is swallowed and null is returned;
        // MsgItem checks for null and falls back to a bundled icon.
        try
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            fs.Close();
            // The 100x100 size is only a starting size, since LoadImage resizes the texture to the
            // decoded image.
            Texture2D texture = new Texture2D(100, 100);
            texture.LoadImage(bytes);
            return texture;
        }
        catch (Exception e)
        {
        }
        return null;
    }

    /// <summary>
    /// 从文件路径读取图片并根据图片显示的控件大小压缩
    /// </summary>
    /// <returns>
    /// The texture from file.
    /// </returns>
    /// <param name='path'>
    /// 文件路径.
    /// </param>
    /// <param name='w'>
    /// 压缩宽度.
    /// </param>
    /// <param name='h'>
    /// 压缩高度.
    /// </param>
    public static Texture2D getTextureFromFile(string path, int w, int h)
    {
        try
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            Texture2D texture = new Texture2D(w, h);
            texture.LoadImage(bytes);
            fs.Close();
            fs = null;
            return texture;
        }
        catch (Exception e)
        {
        }
        return null;
    }



    /// <summary>
    /// Returns the file's whole contents, or null if opening or reading throws.
    /// </summary>
    public static byte[] getByteFromFile(string path)
    {
        try
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            fs.Close();
            fs = null;
            return bytes;
        }
        catch (Exception e)
        {
        }
        return null;
    }

	
}
