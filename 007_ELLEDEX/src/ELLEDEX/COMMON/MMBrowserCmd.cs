using System;
using System.Windows.Forms;
using System.IO;

using MultiMedia;
using ELLEDEX.SDK;

namespace ELLEDEX.COMMON
{
  /// <summary>
  /// Normalises user-supplied addresses before navigation.
  /// </summary>
  static class MMBrowserCmd
  {
    public static String ParseWebURL(String url)
    {
      String head = url.TrimStart('"').TrimEnd('"');
      if (!head.StartsWith("http://") && !head.StartsWith("https://") && !head.StartsWith("file://"))
      {
        head = @"https://" + head;
      }
      else if (head.StartsWith("file://"))
      {
        String[] split = head.Split(new char[] { '?' }, 2);
        // The file path is made absolute, and the query after the first '?' is kept.
        head = Path.GetFullPath(split[0].Substring(split[0].Length > 9 && split[0][7] == '/' && split[0][9] == ':' ? 8 : 7));
        head = head.Insert(0, @"file://");
        if (split.Length > 1 && !String.IsNullOrEmpty(split[1])) head = head.Insert(head.Length, @"?" + split[1]);
      }
      return head;
    }

    public static String ParseWebURLUsrPass(String url, String user, String pass)
    {
      if (!String.IsNullOrEmpty(user))
      {
        String temp = url;
        int position = temp.IndexOf("://");
        if (position != -1)
        {
          return temp.Insert(position + 3, Uri.EscapeDataString(user) + ":" + Uri.EscapeDataString(pass ?? String.Empty) + "@");
        }
      }
      return url;
    }
  }
}
