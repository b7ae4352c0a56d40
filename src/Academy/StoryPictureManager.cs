/*
 * Creates story pictures from a prefab under one parent. Each picture is initialised with this
 * manager and the story manager, loads its texture by effect name, and is kept in a list so that
 * OnDestroy can destroy the pictures still alive.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Academy {
namespace Story {
public class StoryPictureManager : MonoBehaviour {
  List<AdvPictureObject> picture_list_ = new List<AdvPictureObject>();
  [SerializeField] private BaseClass.StoryManagerBase manager_;
  [SerializeField] private Transform picture_parent_;
  [SerializeField] private AdvPictureObject prefab_;

  public Transform picture_root {
    get { return picture_parent_; }
  }

  public AdvPictureObject CreatePicture(string target_effect_name) {
    AdvPictureObject obj = null;
    // The index is the count before adding, so the first picture is 0, named "Picture000 :
    // <name>", and that index is passed to LoadTexture.
    int no = picture_list_.Count;
    obj = Instantiate(prefab_);
    obj.name = "Picture" + no.ToString("000") + " : " + target_effect_name;
    Transform trans = obj.transform;
    // The local transform is reset after parenting, so the picture sits at the parent's origin
    // whatever the prefab held.
    trans.parent = picture_parent_;
    trans.localPosition = Vector3.zero;
    trans.localRotation = Quaternion.identity;
    trans.localScale = Vector3.one;
    obj.Initialize(this, manager_);
    obj.LoadTexture(target_effect_name, no);
    picture_list_.Add(obj);
    return obj;
  }

  void OnDestroy() {
    foreach (var o in picture_list_) {
      // Skips pictures that were already destroyed elsewhere.
      if (o != null) {
        Destroy(o.gameObject);
      }
    }
    picture_list_.Clear();
    manager_ = null;
    picture_parent_ = null;
    prefab_ = null;
  }
}
} // namespace Story
} // namespace Academy
