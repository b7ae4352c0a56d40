using UnityEngine;
using System.Collections.Generic;

#if UNITY_IOS
#endif



[System.Serializable]
public class UniWebViewEdgeInsets {
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }

    public override int GetHashCode() {
        return (top + left + bottom + right).GetHashCode();
    }

    public override bool Equals(object obj) {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }
        UniWebViewEdgeInsets inset = (UniWebViewEdgeInsets)obj;
        return (top == inset.top) && (left == inset.left) &&
                (bottom == inset.bottom) && (right == inset.right);
    }

    public override string ToString() {
        return string.Format ("top:{0}\nbottom:{1}\nleft:{2}\nright:{3}", top, bottom, left, right);
    }

    public static bool operator == (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
        return object.Equals (inset1, inset2);
    }

    public static bool operator != (UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) {
        return !object.Equals (inset1, inset2);
    }

}

public struct UniWebViewMessage {
    public UniWebViewMessage(string rawMessage) : this() {
        this.rawMessage = rawMessage;

        string[] urlSeparator = new string[] { "://" };
        string[] schemaSep = rawMessage.Split(urlSeparator, System.StringSplitOptions.None);

        if (schemaSep.Length >= 2) {
            scheme = schemaSep[0];

            string rawPath = "";
            for (int i = 1; i < schemaSep.Length; i++) {
                rawPath += (i > 1 ? "://" : "") + schemaSep[i];
            }

            string[] pathSep = rawPath.Split("?"[0]);

            path = pathSep[0].TrimEnd("/"[0]);

            args = new Dictionary<string, string>();

            if (pathSep.Length > 1) {
                string[] argsArray = pathSep[1].Split("&"[0]);
                foreach (string arg in argsArray) {
                    string[] keyValue = arg.Split("="[0]);
                    if (keyValue.Length > 1) {
                        args[keyValue[0]] = (WWW.UnEscapeURL(keyValue[1]));
                    }
                }
            }
        } else {
            Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
        }
    }

    public string rawMessage { get; private set; }
    public string scheme { get; private set; }
    public string path { get; private set; }
    public Dictionary<string, string> args { get; private set; }
}


public enum UniWebViewOrientation {
    Portrait = 0,
    LandScape
}

public enum UniWebViewTransitionEdge {
    None  = 0,
    Top,
    Left,
    Bottom,
    Right
}
