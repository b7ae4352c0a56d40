/*
 * Releases materials and textures when objects are destroyed. DestroyStanby adds a fresh copy of
 * this component to every object at or under this one that has a Renderer, ParticleSystem,
 * UISprite or UITexture, and points each copy at one of those components. An object with several
 * such components gets several copies. When destroyed, each copy destroys its renderer or particle
 * materials, assets included, or detaches the sprite's atlas or the UITexture's main texture.
 */
using UnityEngine;
using Academy;

namespace Academy{
namespace Common{
//MonoBehaviourの破棄時にUnityのAssetバンドルから作成された，InstantiateされたオブジェクトのMaterial参照を破棄する
//スプライトシートの参照も含む
public class AutoDestroyMaterial : MonoBehaviour {
	public Renderer 		render { get; set; }
	public ParticleSystem 	particle { get; set; }
	public UISprite			sprite { get; set; }
    public UITexture        texture { get; set; }

	public void DestroyStanby()
	{
		foreach( Renderer rd in GetComponentsInChildren<Renderer>() ) {
			rd.gameObject.AddComponent<AutoDestroyMaterial>().render = rd;
		}
		foreach( ParticleSystem rd in GetComponentsInChildren<ParticleSystem>() ) {
			rd.gameObject.AddComponent<AutoDestroyMaterial>().particle = rd;
		}
		foreach( UISprite rd in GetComponentsInChildren<UISprite>( ) ){
			rd.gameObject.AddComponent<AutoDestroyMaterial>().sprite = rd;
		}
        foreach( UITexture rd in GetComponentsInChildren<UITexture>( ) ){
            rd.gameObject.AddComponent<AutoDestroyMaterial>().texture = rd;
        }
	}

	void OnDestroy() {
		if( render != null && render.materials != null ){
			foreach( Material mat in render.materials ){
				// Passing allowDestroyingAssets as true lets DestroyImmediate also remove
				// materials that are project assets.
				GameObject.DestroyImmediate( mat, true );
			}
		}
		if( particle != null && particle.GetComponent<Renderer>().materials != null ){
			foreach( Material mat in particle.GetComponent<Renderer>().materials ){
				GameObject.DestroyImmediate( mat, true );
			}
		}
		if(sprite != null && sprite.material != null){
			sprite.atlas = null;
			sprite = null;
		}
        if (texture != null && texture.material != null)
        {
            texture.mainTexture = null;
            texture = null;
        }
	}
}
}//Common
}//Academy
