/*
 * Static helpers that composite one pixel array over another by alpha blending, optionally using a
 * second pair of arrays as grayscale depth. Each pass walks the shorter of src and dst and writes
 * into src's own array. The depth variant also writes into src_d and records in temp which dst
 * pixels won. AlphaBlend always puts dst over src.
 */
using UnityEngine;

public static class TextureBlender {

      //Depth用のブレンダー
      public static void BlendTex( Color[] src, Color[] dst,
                                 Color[] src_d, Color[] dst_d,
                                 ref Color[] src_result, ref Color[] depth_result, ref Color[] temp, bool alpha_black )
      {

        // src_result is pointed at src, so results overwrite the input pixels in place;
        // depth_result likewise aliases src_d.
        src_result = src;
        depth_result = src_d;

        for( int i = 0;i < Mathf.Min(src.Length,dst.Length);i++){

          //アルファ値だけ黒なら、グレー値は強制的に強くさせる。
          if(alpha_black){
            // With alpha_black, dst depth pixels with zero alpha become opaque black and the
            // others get alpha forced to one, changing dst_d in place.
            if( dst_d[i].a == 0f ){
              dst_d[i] = Color.black;
            }else{
              Color black = dst_d[i];
              black.a = 1f;
              dst_d[i] = black;
            }
          }

          //配置先が透明なら配置する前のをつかう
          if( dst[i].a == 0f ){
            src_result[i] = src[i];
          //配置されるところの方がグレー値が強ければ配置先が前面に来る
          }else if( dst_d[i].grayscale >= src_d[i].grayscale ){
            src_result[i] = AlphaBlend( src[i], dst[i] );
            Color dst_result = dst_d[i];
            dst_result.a = 1f;
            depth_result[i] = dst_result;
            temp[i] = dst[i];
          //配置される方が不透明で配置先がアルファが0ではない場合
          }else
          //配置されるものが不透明の場合
          if( src[i].a == 1f ){
            //既に、デプスが完了しているパスであればアルファブレンドを無視する。
            if( temp[i].a == 1f ){
              src_result[i] = src[i];
            //アルファがかかっているパスであれば
            }else{
              //これまでのdepthの中で透明だったのでdepthが弱いと、
              //奥にある不透明のものが存在するので強制的に統合を行う。
              src_result[i].a = (1f * temp[i].a) + (dst[i].a * (1f - temp[i].a));
              src_result[i].r = (temp[i].r * temp[i].a + (1f-temp[i].a) ) * dst[i].a * dst[i].r / src_result[i].a;
              src_result[i].g = (temp[i].g * temp[i].a + (1f-temp[i].a) ) * dst[i].a * dst[i].g / src_result[i].a;
              src_result[i].b = (temp[i].b * temp[i].a + (1f-temp[i].a) ) * dst[i].a * dst[i].b / src_result[i].a;
              if( src_result[i].a < 1f){
                src_result[i] = AlphaBlend( src[i], src_result[i] );
              }
            }
          }else{
            // src is behind and translucent, so dst is blended over it.
            src_result[i] = AlphaBlend( src[i], dst[i] );
          }
        }

      }

      public static void BlendTex( Color[] src, Color[] dst, ref Color[] src_result )
      {
        src_result = src;

        for( int i = 0;i < Mathf.Min(src.Length,dst.Length);i++){

          //配置先が透明なら配置する前のをつかう
          if( dst[i].a == 0f ){
            src_result[i] = src[i];
          }else{
            src_result[i] = AlphaBlend( src[i], dst[i] );
          }
        }
      }

      /// <summary>
      /// dst is the upper layer, and the output alpha is dst.a + src.a·(1 − dst.a). An opaque dst
      /// returns dst unchanged; dst.a 0.5 over src.a 1 gives alpha 1.
      /// </summary>
      public static Color AlphaBlend( Color src, Color dst )
      {
        Color result = new Color(0f,0f,0f,0f);
        result.a = (1f * dst.a) + (src.a * (1f - dst.a));
        result.r = _AlphaBlend( src.r, src.a, dst.r, dst.a, result.a );
        result.g = _AlphaBlend( src.g, src.a, dst.g, dst.a, result.a );
        result.b = _AlphaBlend( src.b, src.a, dst.b, dst.a, result.a );
        return(result);
      }

      static float _AlphaBlend(float C_src, float A_src, float C_dst, float A_dst, float A_out)
      {
        // The callers in this class reach this only with dst alpha above zero, so A_out is never
        // zero there.
        return( (C_dst * A_dst + (1.0f - A_dst) * A_src * C_src) / A_out );
      }

    }
