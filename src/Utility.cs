/*
 * Static helpers for UTF-8 decoding, per-pixel blending of Color arrays with an optional depth
 * layer, decimal truncation and rounding away from zero, stripping non-digits, and reading network
 * reachability. Both BlendTex overloads write their results into the src array itself, and both
 * use AlphaBlend, which composites dst over src.
 */
using UnityEngine;

public static class Utility {
    public static string EncodingToUTF8(byte[] in_data)
    {
        // Decodes the whole array as UTF-8; invalid byte sequences become replacement characters.
        return System.Text.Encoding.UTF8.GetString(in_data);
    }

    /// <summary>インクブロットはレイヤーの最背面なので、その考慮しながら重ね合わせ</summary>
    public static void BlendTex(Color[] src, Color[] dst, Color[] src_d, Color[] dst_d, ref Color[] src_result, ref Color[] depth_result, ref Color[] temp, ref Color[] temp_a, bool alpha_black) {
        //resultはresult配列の参照
        src_result = src;
        // depth_result becomes the src_d array itself, so depth results overwrite that input in
        // place, just as colours overwrite src.
        depth_result = src_d;
        // Only the first min(src.Length, dst.Length) pixels are processed, so src_d, dst_d, temp
        // and temp_a must be at least that long.
        for (int i = 0; i < Mathf.Min(src.Length, dst.Length); ++i)
        {
            if (alpha_black)
            {//ゲーム中アルファ0はピンクのバグ修正
                // With alpha_black, the caller's dst_d array is changed before the comparisons
                // below: a transparent depth pixel becomes magenta, and any other pixel is made
                // opaque.
                if (dst_d[i].a == 0)
                {
                    dst_d[i] = Color.magenta;
                }
                else {
                    Color tmp = dst_d[i];
                    tmp.a = 1.0f;
                    dst_d[i] = tmp;
                }
            }
            
            if (dst[i].a == 0)
            {//背景色は透過ならそのまま上書き
                src_result[i] = src[i];
                continue;
            }
            // When dst's depth grayscale is higher, dst is blended over src, dst's opaque depth
            // replaces the result depth, and dst is saved in temp and temp_a.
            if (dst_d[i].grayscale > src_d[i].grayscale )
            {
                src_result[i] = AlphaBlend(src[i], dst[i]);
                Color tmp = dst_d[i];
                tmp.a = 1.0f;
                depth_result[i] = tmp;
                temp[i] = dst[i];

                temp_a[i] = dst[i];

                continue;
            }
            // 深度が同じならふつうにブレンドする
            if (dst_d[i].grayscale == src_d[i].grayscale)
            {
                src_result[i] = AlphaBlend(src[i], dst[i]);
                continue;
            }
            
            // When dst's depth is lower, the saved temp_a pixel is drawn over dst and src goes
            // into temp. temp_a therefore carries state from earlier calls.
            src_result[i] = AlphaBlend(dst[i], temp_a[i]);
            temp[i] = src[i];

        }

    }

    /// <summary>通常時のブレンド</summary>
    public static void BlendTex(Color[] src, Color[] dst, ref Color[] src_result) {
        //resultはresult配列の参照
        src_result = src;
        for (int i = 0; i < Mathf.Min(src.Length, dst.Length); ++i)
        {
            if (dst[i].a == 0)
            {//背景色は透過ならそのまま上書き
                src_result[i] = src[i];
                continue;
            }
            // Pixels with a transparent dst keep src; all others get dst composited over src.
            src_result[i] = AlphaBlend(src[i], dst[i]);
        }

    }
    /// <summary>アルファブレンドして、有効なアルファ値を出す</summary>
    public static Color AlphaBlend(Color src, Color dst)
    {
        Color result = new Color(0,0,0,0);
        // Porter-Duff over with dst on top: src alpha 0.5 and dst alpha 0.5 give 0.5 + 0.5 × 0.5 =
        // 0.75.
        result.a = 1.0f * dst.a + src.a * (1 - dst.a);
        result.r = _AlphaBlend(src.r, src.a, dst.r, dst.a, result.a);
        result.g = _AlphaBlend(src.g, src.a, dst.g, dst.a, result.a);
        result.b = _AlphaBlend(src.b, src.a, dst.b, dst.a, result.a);
        return result;
    }

    /// <summary>
    /// Cout = (Cdst * Adst + (1 - Adst) * Asrc * Csrc) / Aout
    /// </summary>
    /// <returns>The alpha.</returns>
    /// <param name="C_src">C source.</param>
    /// <param name="A_src">A source.</param>
    /// <param name="C_dst">C dst.</param>
    /// <param name="A_dst">A dst.</param>
    /// <param name="A_out">A out.</param>
    static float _AlphaBlend(float C_src, float A_src, float C_dst, float A_dst, float A_out)
    {
        // For example, C_src 1, A_src 1, C_dst 0, A_dst 0.5 and A_out 1 give (0 + 0.5 × 1 × 1) / 1
        // = 0.5.
        return (C_dst * A_dst + (1 - A_dst) * A_src * C_src) / A_out;
    }
    public static string GetCurrentTime()
    {
        return null;
    }

    /// <summary>数字以外の文字を削除.</summary>
    public static string GetTextForOnlyNumber(string text)
    {
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]");
        // Keeps only ASCII digits, so "12a-3" becomes "123".
        return regex.Replace(text, string.Empty);
    }

    /// <summary>少数切り捨て.</summary>
    public static double ToRoundDown(double dValue, int iDigits)
    {
        // Truncates toward zero at iDigits decimals: 1.239 with 2 digits gives floor(123.9)/100 =
        // 1.23, and -1.239 gives -1.23. A negative iDigits works on tens, so 123 with -1 gives
        // 120.
        double dCoef = System.Math.Pow(10, iDigits);
        return dValue > 0 ? System.Math.Floor(dValue * dCoef) / dCoef :
                            System.Math.Ceiling(dValue * dCoef) / dCoef;
    }

    /// <summary>少数切り捨て.</summary>
    public static float ToRoundDown(float dValue, int iDigits)
    {
        // Same truncation as the double overload, done in float precision with Mathf.
        float dCoef = Mathf.Pow(10, iDigits);
        return dValue > 0 ? Mathf.Floor(dValue * dCoef) / dCoef :
                            Mathf.Ceil(dValue * dCoef) / dCoef;
    }

    /// <summary>少数切り上げ.</summary>
    public static double ToRoundUp(double dValue, int iDigits)
    {
        double dCoef = System.Math.Pow(10, iDigits);
        // Rounds away from zero: 1.231 with 2 digits gives ceiling(123.1)/100 = 1.24, and -1.231
        // gives floor(-123.1)/100 = -1.24.
        return dValue > 0 ? System.Math.Ceiling(dValue * dCoef) / dCoef :
                            System.Math.Floor(dValue * dCoef) / dCoef;
    }

    /// <summary>少数切り上げ.</summary>
    public static float ToRoundUp(float dValue, int iDigits)
    {
        float dCoef = Mathf.Pow(10, iDigits);
        // Same rounding as the double overload, done in float precision with Mathf.
        return dValue > 0 ? Mathf.Ceil(dValue * dCoef) / dCoef :
                            Mathf.Floor(dValue * dCoef) / dCoef;
    }

    /// <summary>ネットワークの状態取得.</summary>
    public static bool IsNetworkConnecting()
    {
        // Either reachable state counts as connected, while NotReachable and any other value
        // return false. Each result also writes a log line.
        switch (Application.internetReachability)
        {
            // キャリアデータネットワーク経由でインターネットに接続している場合
            case NetworkReachability.ReachableViaCarrierDataNetwork:
                Debug.Log("キャリアデータネットワーク経由");
                return true;

            // Wifiまたはケーブル経由でインターネットに接続している場合
            case NetworkReachability.ReachableViaLocalAreaNetwork:
                Debug.Log("Wifiまたはケーブル経由");
                return true;

            // インターネットに接続していない場合
            case NetworkReachability.NotReachable:
            default:
                Debug.Log("ネットワーク圏外");
                return false;
        }
    }

    /// <summary>ネットワークの状態取得.</summary>
    public static NetworkReachability NetworkConnectingState()
    {
        // Returns the raw enum without logging, for callers that need to tell carrier data apart
        // from a local network.
        return Application.internetReachability;
    }
}
