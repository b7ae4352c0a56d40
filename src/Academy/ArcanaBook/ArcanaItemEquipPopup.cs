/*
 * Shows a confirmation popup for equipping a garment item, with the new item always shown and the
 * currently equipped one shown only when its id is zero or more. Setup creates each item view from
 * a prefab the first time it is needed and reuses it on later calls. It then picks the description
 * text and background height by whether a previous item exists, gives one callback to both
 * buttons, and activates the object. Start sets the buttons' return flags and routes the Android
 * back key to cancel.
 */
namespace Academy.ArcanaBook
{
	using UnityEngine;
	using Academy.UI;

public class ArcanaItemEquipPopup : MonoBehaviour {

    /// <summary>
    /// Background heights for the layout with only the new item (440) and the taller layout that
    /// also shows the replaced item (670).
    /// </summary>
    private const int NewEquipHeight    =  440;
    private const int ChangeEquipHeight =  670;

    [SerializeField] private ArcanaItemShortUI  prefab_item_;

    [SerializeField] private UISprite           background_sprite_;
    [SerializeField] private UILabel            description_label_;

    [SerializeField] private DecisionButton     ok_button_;
    [SerializeField] private DecisionButton     cancel_button_;

    [SerializeField] private Transform          before_parent_trans_;
    [SerializeField] private Transform          after_parent_trans_;

    [SerializeField] private AndroidBackKey     android_back_key_;

    private ArcanaItemShortUI   before_item_    = null;
    private ArcanaItemShortUI   after_item_     = null;

    public void Setup( int after_item_id, int before_item_id, ButtonTemplate.DelegateFlag callback ) {

        if ( after_item_ == null ) {
            after_item_ = CreateItemUI( after_parent_trans_ );
        }

        after_item_.Setup( ArcanaItemUIBase.ItemType.kItemTypeGarment, after_item_id );
        after_item_.SetVisibleAbilityDesc( true, true );

        // Any negative id, such as -1, means nothing is equipped yet and selects the single-item
        // layout.
        bool is_exist_before_item = ( before_item_id > -1 ) ;

        if ( is_exist_before_item ) {

            if ( before_item_ == null ) {
                before_item_ = CreateItemUI( before_parent_trans_ );
            }

            before_item_.Setup( ArcanaItemUIBase.ItemType.kItemTypeGarment, before_item_id );
            before_item_.SetVisibleAbilityDesc( true, false );
        }

        string message = null;

        if ( is_exist_before_item ) {
            GameTextBank.TextTable table = GameTextBank.GameTextList.GetTable( "ArcanaBook", "ARCANABOOK_EQUIP_DESCRIPTION2" );
            message = table.text;
        }
        else {
            message = GameTextBank.GameTextList.GetTable( "ArcanaBook", "ARCANABOOK_EQUIP_DESCRIPTION1" ).text;
        }

        description_label_.text = message;
        background_sprite_.height = ( is_exist_before_item ) ? ChangeEquipHeight : NewEquipHeight;

        // Both buttons share the callback and differ only by the return_flag values set in Start,
        // 1 for OK and 0 for cancel.
        ok_button_.SetDelegate( callback );
        cancel_button_.SetDelegate( callback );

        ok_button_.ResetLayer();
        cancel_button_.ResetLayer();
        
        this.gameObject.SetActive( true );
    }

		public void		Close() {
			this.gameObject.SetActive( false );
		}

    private ArcanaItemShortUI CreateItemUI( Transform parent ) {

        ArcanaItemShortUI item = Instantiate( prefab_item_ ) as ArcanaItemShortUI;

        // Resets the local transform so the view sits at its parent's origin, unrotated and at
        // unit scale.
        item.transform.parent           = parent;
        item.transform.localPosition    = Vector3.zero;
        item.transform.localRotation    = Quaternion.identity;
        item.transform.localScale       = Vector3.one;

        // Turns off the item view's own button so only the popup's buttons respond.
        item.SetActiveButton( false );

        return item;
    }

	// Use this for initialization
	void Start () {
        ok_button_.return_flag = 1;
        cancel_button_.return_flag = 0;

        // The back key sends OnClick to the cancel button, so it acts like a cancel press.
        android_back_key_.SetSendMessageObject( cancel_button_.gameObject, "OnClick" );
	}
	
}

}
