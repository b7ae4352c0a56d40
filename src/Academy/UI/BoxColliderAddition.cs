/*
 * Keeps this component in the shared collider controller's list for as long as the component
 * exists. Each enable sets flag to 1 and switches the assigned collider on.
 */
using UnityEngine;

namespace Academy.UI{
  public class BoxColliderAddition : MonoBehaviour{
                
    [SerializeField]
    public Collider collider_;

    public int flag{ get; set; }

    private void Awake()
    {
      Academy.GameSystem.collider_controller.AddColliderList(this);
    }

    private void OnEnable()
    {
      flag = 1;
      collider_.enabled = true;
    }

    private void OnDestroy()
    {
      Academy.GameSystem.collider_controller.RemoveColliderList(this);
    }


  }

}
