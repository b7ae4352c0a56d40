/***
  @class        ReverseMesh.cs
  @brief        Unity向け Meshを反転させるスクリプトであります
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrenia
{
  using MESH = UnityEngine.Mesh;
  using MESH_FILTER = UnityEngine.MeshFilter;

  /// @note Key to attach to mesh object
  [RequireComponent( typeof( MESH_FILTER ) )]
  public class ReverseMesh : MonoBehaviour {
    /// <summary>
    /// Objects hidden on a touch start.
    /// </summary>
    [SerializeField] private List< GameObject > list_ = new List< GameObject >();
    /// <summary>
    /// Chooses which triangles flip: 0 flips all of them, a negative value flips only those whose
    /// face normal has y below 0, and a positive value flips only those with y above 0.
    /// </summary>
    [SerializeField] private int screening_;
    private bool is_touch_;
    /// <summary>
    /// Swaps the first two indices of each chosen triangle, reversing its winding and so its
    /// facing, then writes the indices back and recomputes the normals.
    /// </summary>
    void Reverse()
    {
      // target のメッシュフィルターを取得
      MESH_FILTER mf = GetComponent< MESH_FILTER >();
      if ( mf != null )
      {
        //法線は面の向きをあらわすベクトル。　普通はポリゴン単位。
        //複数の面で頂点を共有してるなら頂点単位。
        //UVをそのままに反時計回りに面を構成する頂点の並び順を変えればおｋ。
        MESH msh = mf.mesh;
        Vector3[] verts = msh.vertices;
        for ( int smi = 0; smi < msh.subMeshCount; ++ smi )
        {
          int[] tris = msh.GetTriangles( smi );
          for ( int i = 0; i < tris.Length; i += 3 )
          {
            Vector3 vec0 = verts[ tris[i + 1] ] - verts[ tris[i] ];
            Vector3 vec1 = verts[ tris[i + 2] ] - verts[ tris[i] ];
            // The cross product follows the winding. For vertices (0,0,0), (1,0,0) and (0,0,1) it
            // is (0,-1,0), so that triangle flips only when screening_ is 0 or negative.
            Vector3 cro = Vector3.Cross( vec0, vec1 );
            // Because && binds tighter than ||, each sign test pairs with its own y check.
            if ( screening_ == 0 || ( screening_ < 0 && cro.y < 0 || screening_ > 0 && cro.y > 0 ) )
            {
              int temp = tris[i];
              tris[i] = tris[i + 1];
              tris[i + 1] = temp;
            }
          }
          // 三角形の並びを書き戻す
          msh.SetTriangles(tris, smi);
        }
        // 法線を再計算。
        msh.RecalculateNormals();
      }
    }

    void Hoge() {
      foreach ( var i in list_ ) {
        i.SetActive( false );
      }
    }

    /// <summary>
    /// OnValidate runs when the script loads and on every inspector edit, so each such call flips
    /// the chosen triangles once more.
    /// </summary>
    void OnValidate() {
      Reverse();
    }

    void Update() {
      // is_touch_ makes the hide run once per touch, and it is reset only after every finger
      // lifts.
      if ( Input.touchCount > 0 && !is_touch_ ) {
        is_touch_ = true;
        Hoge();
      } else if ( Input.touchCount <= 0 ) {
        is_touch_ = false;
      }
    }
  }
}
