/*
 * Builds a radar chart as a triangle-fan mesh with one outer vertex per genre, spaced 360 /
 * genre_number degrees apart and pulled toward the centre by that genre's answered / attempted
 * ratio. CreateChart must run first: it stores the two count lists, builds the mesh and material,
 * spawns a pooled vertex light at each outer point and creates one LineRenderer per outline edge.
 * UpdateRadarChart rebuilds the geometry from the stored lists and moves those existing lines by
 * index. UpdateChartMeshFilter tints every vertex of the built mesh with one color.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

namespace Academy.MyRecord
{
	// レーダーチャート
	public class MyRecordChart : Common.PoolControllerBace
	{
		private const float DEGREE_360 = 360.0f;
		private const float DEGREE_180 = 180.0f;
		// 配列
		[SerializeField]
		UISprite				vertex_light_ = null;				// 頂点ライト
		[SerializeField]
		Texture 				texture_ = null;					// テクスチャ
		[SerializeField]
		Shader 					shader_ = null;						// シェーダー
		[SerializeField]
		Shader 					line_shader_ = null;				// ライン用
		[SerializeField]
		MeshRenderer 			mesh_renderer_ = null;				// メッシュレンダラー
		[SerializeField]
		MeshFilter 				mesh_filter_ = null;				// メッシュフィルター
		[SerializeField]
		int						genre_number = 3;					// 頂点数
		[SerializeField]
		float  					radius_length = 200.0f;				// 半径
		[SerializeField]
		string					pool_name_ = string.Empty;			// 作成された時点のプールの名前

		// 外部参照
		UISprite				light_ = null;						// 使用オブジェクト

		// 内部
		int						chart_Que_depth = 3030;				// キューの深さ
		List<int> 				prophecy_count_list_ = new List<int>();	// 挑戦した数のリスト
		List<int>				answer_count_list_ = new List<int>();	// 答えられた数のリスト
		Mesh 					mesh_ = null;						// メッシュ
		/// <summary>
		/// CreateChart fills this in vertex order, and UpdateRadarChart reads entry i for vertex i.
		/// </summary>
		List<LineRenderer> 		line_renderer_list_ = new List<LineRenderer>(); //ラインをしまっておく
		/// <summary>
		/// Extra distance added past each scaled radius for the vertex lights and the outline end
		/// points, but not for the mesh vertices.
		/// </summary>
		float					vertex_length = 0.0f;	            // 中心からの頂点光までの長さ

		//頂点に出現
		public void CreateChart( List<int> in_answer_count_list, List<int> in_prophecy_count_list)
		{
			// The lists are held by reference, so a later UpdateRadarChart sees any changes the
			// caller made to them.
			answer_count_list_ = in_answer_count_list;
			prophecy_count_list_ = in_prophecy_count_list;
			// オブジェクトプールを作成
			PoolCreate(pool_name_, gameObject, false);
			// Reading MeshFilter.mesh gives this renderer its own mesh instance, which is then
			// filled in place.
			mesh_ = mesh_filter_.mesh;

			// The last slot, index genre_number, is the centre, and indexes 0 to genre_number - 1
			// are the outer points.
			Vector3[] vertices = new Vector3[genre_number + 1];	// 頂点情報
			Vector2[] uv = new Vector2[genre_number + 1];		// UV
			int[] triangles = new int[genre_number * 3];		// 三角形数

			for (int i = 0; i < vertices.Length; i++) 
			{
				// ポリゴンの作成
				// テクスチャと極座標、メッシュの設定
				// 中心ならば
				if (i == vertices.Length - 1)
				{
					vertices[i] = Vector3.zero;     			// 頂点
					uv[i] = new Vector2( 0.3f, 0.3f);			// UV
					
				}
				// 外周ならば
				else
				{
					//正答率を出す
					float accuracy_rate = AccuracyRate(i);
					// A genre with no correct answers or no attempts would collapse onto the
					// centre, so a rate of 0 becomes 0.1 and the point stays at one tenth of the
					// radius.
					if(accuracy_rate <= 0.0f)
					{
						//低すぎる場合を補正
						accuracy_rate = accuracy_rate + 0.1f;
					}
					
					float degree = DEGREE_360 / genre_number;		// 度数
					float rote = Mathf.Deg2Rad;					// 回転角度 = Π/180
					// x uses -sin and y uses cos, so vertex 0 points straight up and later
					// vertices step to the left. With genre_number 3, radius 200 and rate 0.5,
					// vertex 1 at 120 degrees lands at (-86.6, -50).
					vertices[i] = new Vector3(Mathf.Sin(i * degree * rote) * -radius_length * accuracy_rate, 
					                          Mathf.Cos(i * degree * rote) * radius_length * accuracy_rate, 
					                          0);  
					uv[i] = new Vector2(0.5f, 0.5f);			// UV
					// The light uses the same angle at radius * rate + vertex_length with z -1,
					// and CreateVertexLight moves it one more unit along -z.
					CreateVertexLight(new Vector3(Mathf.Sin(i * degree * rote) * -(radius_length * accuracy_rate + vertex_length),
					                              Mathf.Cos(i * degree * rote) * (radius_length * accuracy_rate + vertex_length), -1));
					GameObject self = new GameObject("Line");
					self.transform.parent = transform;
					self.transform.localScale = Vector3.one;
					self.transform.localPosition = Vector3.zero;
					LineRenderer line_renderer = self.AddComponent<LineRenderer>();
					line_renderer.SetVertexCount(2);
					line_renderer.useWorldSpace = false;
					line_renderer.material = new Material(line_shader_);
					line_renderer.material.color = Color.white;
					line_renderer.material.renderQueue = chart_Que_depth;
					line_renderer.SetWidth(0.004f,0.004f);
					line_renderer.SetPosition(0, new Vector3(Mathf.Sin(i * degree * rote) * -(radius_length * accuracy_rate + vertex_length),
					                                         Mathf.Cos(i * degree * rote) * (radius_length * accuracy_rate + vertex_length), -1));
					line_renderer_list_.Add(line_renderer);
					// The last outer vertex closes the outline back to vertex 0. It uses rate 0
					// and angle genre_number * degree, which is 360 degrees and lands on vertex
					// 0's position.
					if(i != vertices.Length - 2)
					{
						accuracy_rate = AccuracyRate(i+1);
						if(accuracy_rate <= 0.0f)
						{
							accuracy_rate = accuracy_rate + 0.1f;
						}
						
						line_renderer.SetPosition(1, new Vector3(Mathf.Sin((i+1) * degree * rote) * -(radius_length * accuracy_rate + vertex_length), 
						                                         Mathf.Cos((i+1) * degree * rote) * (radius_length * accuracy_rate + vertex_length), -1));  
					}
					else
					{
						accuracy_rate = AccuracyRate(0);
						if(accuracy_rate <= 0.0f)
						{
							accuracy_rate = accuracy_rate + 0.1f;
						}
						
						line_renderer.SetPosition(1, new Vector3(Mathf.Sin((i+1) * degree * rote) * -(radius_length * accuracy_rate + vertex_length), 
						                                         Mathf.Cos((i+1) * degree * rote) * (radius_length * accuracy_rate + vertex_length), -1));
					}
				}
			}
			
			// ３角形の設定
			for(int i=0; i<genre_number; i++)
			{
				// Builds the fan: triangle i is (outer i, centre, outer i + 1), and the last
				// triangle wraps to vertex 0. For genre_number 3 this gives 0,3,1, 1,3,2, 2,3,0.
				for(int j=0; j<3; j++)
				{
					switch(j)
					{
					case 0:
						triangles[i*3+j] = i;
						break;
					case 1:
						triangles[i*3+j] = genre_number;
						break;
					case 2:
						if(i != genre_number -1)
						{
							triangles[i*3+j] = i+1;
						}
						else
						{
							triangles[i*3+j] = 0;
						}
						break;
					}
				}
			}
			mesh_.vertices = vertices;
			mesh_.uv = uv;
			mesh_.triangles = triangles;
			mesh_.RecalculateNormals();
			mesh_.RecalculateBounds();
			
			// A new material is set as shared. Reading .material afterwards gives this renderer
			// its own copy, and the texture and render queue are set on that copy.
			mesh_renderer_.sharedMaterial = new Material(shader_);
			
			mesh_renderer_.material.mainTexture = texture_;
			
			mesh_renderer_.material.renderQueue = chart_Que_depth;
		}

		// レーダーチャートアップデート
		void UpdateRadarChart()
		{
			// Rebuilds vertices, UVs and triangles without spawning lights or touching the
			// material. It needs line_renderer_list_ filled by an earlier CreateChart with the
			// same genre_number.
			mesh_ = mesh_filter_.mesh;
			
			Vector3[] vertices = new Vector3[genre_number + 1];	// 頂点情報
			Vector2[] uv = new Vector2[genre_number + 1];		// UV
			int[] triangles = new int[genre_number * 3];		// 三角形数
			
			for (int i = 0; i < vertices.Length; i++) 
			{
				// ポリゴンの作成
				// テクスチャと極座標、メッシュの設定
				// 中心ならば
				if (i == vertices.Length - 1)
				{
					vertices[i] = Vector3.zero;     			// 頂点
					uv[i] = new Vector2( 0.3f, 0.3f);			// UV
				}
				// 外周ならば
				else
				{
					//正答率を出す
					float accuracy_rate = AccuracyRate(i);
					if(accuracy_rate <= 0.0f)
					{
						//低すぎる場合を補正
						accuracy_rate = accuracy_rate + 0.1f;
					}
					
					float degree = DEGREE_360 / genre_number;		// 度数
					float rote = Mathf.Deg2Rad;					// 回転角度 = Π/180
					vertices[i] = new Vector3(Mathf.Sin(i * degree * rote) * -radius_length * accuracy_rate, 
					                          Mathf.Cos(i * degree * rote) * radius_length * accuracy_rate, 
					                          0);  
					uv[i] = new Vector2(0.5f, 0.5f);			// UV
					
					
					GameObject self = new GameObject("Line");
					self.transform.parent = transform;
					self.transform.localScale = Vector3.one;
					self.transform.localPosition = Vector3.zero;
					line_renderer_list_[i].SetVertexCount(2);
					line_renderer_list_[i].useWorldSpace = false;
					line_renderer_list_[i].material = new Material(line_shader_);
					line_renderer_list_[i].material.color = Color.white;
					line_renderer_list_[i].material.renderQueue = chart_Que_depth + 100;
					line_renderer_list_[i].SetWidth(0.004f,0.004f);
					line_renderer_list_[i].SetPosition(0, new Vector3(Mathf.Sin(i * degree * rote) * -(radius_length * accuracy_rate + vertex_length),
					                                                  Mathf.Cos(i * degree * rote) * (radius_length * accuracy_rate + vertex_length),  -1));
					if(i != vertices.Length - 2)
					{
						accuracy_rate = AccuracyRate(i+1);
						if(accuracy_rate <= 0.0f)
						{
							accuracy_rate = accuracy_rate + 0.1f;
						}
						
						line_renderer_list_[i].SetPosition(1, new Vector3(Mathf.Sin((i+1) * degree * rote) * -(radius_length * accuracy_rate + vertex_length), 
						                                                  Mathf.Cos((i+1) * degree * rote) * (radius_length * accuracy_rate + vertex_length), -1));  
					}
					else
					{
						accuracy_rate = AccuracyRate(0);
						if(accuracy_rate <= 0.0f)
						{
							accuracy_rate = accuracy_rate + 0.1f;
						}
						
						line_renderer_list_[i].SetPosition(1, new Vector3(Mathf.Sin((i+1) * degree * rote) * -(radius_length * accuracy_rate + vertex_length), 
						                                                  Mathf.Cos((i+1) * degree * rote) * (radius_length * accuracy_rate + vertex_length), -1));
					}
				}
			}
			
			// ３角形の設定
			for(int i=0; i<genre_number; i++)
			{
				for(int j=0; j<3; j++)
				{
					switch(j)
					{
					case 0:
						triangles[i*3+j] = i;
						break;
					case 1:
						triangles[i*3+j] = genre_number;
						break;
					case 2:
						if(i != genre_number -1)
						{
							triangles[i*3+j] = i+1;
						}
						else
						{
							triangles[i*3+j] = 0;
						}
						break;
					}
				}
			}
			mesh_.vertices = vertices;
			mesh_.uv = uv;
			mesh_.triangles = triangles;
			mesh_.RecalculateNormals();
			mesh_.RecalculateBounds();
		}

		//メッシュフィルター更新
		public void UpdateChartMeshFilter(Color in_color)
		{
			// Needs mesh_ from CreateChart. Every vertex, including the centre, gets the same
			// color, so the array length equals genre_number + 1.
			mesh_filter_.sharedMesh = mesh_;
			Color[] color = new Color[mesh_filter_.sharedMesh.vertices.Length];
			for(int i = 0; i < color.Length; i++)
			{
				color[i] = in_color;
			}
			mesh_filter_.mesh.colors = color;
		}

		// 頂点にライト出現
		public void CreateVertexLight(Vector3 pos)
		{
			// Registers a pool for the vertex_light_ prefab and spawns one light from it. light_
			// keeps only the most recent light.
			light_ = vertex_light_.GetComponent<UISprite>();
			PrefabPool pool = new PrefabPool(vertex_light_.transform);
			PrefabPoolCreate(pool);

			light_ = PoolObjectCreate(vertex_light_.transform).GetComponent<UISprite>();
			light_.enabled = true;
			light_.transform.localPosition = pos + new Vector3(0.0f, 0.0f, -1.0f);
			light_.transform.localScale = Vector3.one;
			light_.depth = 0;
			light_.material.renderQueue = chart_Que_depth;
		}

		//正答率計算
		public float AccuracyRate(int index)
		{
			// An unattempted genre returns 0 instead of dividing by zero. For example, 3 answered
			// out of 4 gives 0.75, which puts that vertex at 150 with the default radius of 200.
			if(prophecy_count_list_[index] == 0)
			{
				return 0.0f;
			}
			else
			{
				return (float)answer_count_list_[index] / (float)prophecy_count_list_[index];
			}
		}

	}
}
