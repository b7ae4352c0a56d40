/*
 * Banner for one cosplay item that adds a second "complete" texture, loaded only when ShowComplete
 * is called, next to the main tex and button it uses from SpecialEventTexButtonObject.
 */
using UnityEngine;
using Academy;
using Academy.UI;
using Academy.Common;
using API;

namespace Academy.SpecialEvent
{
public class SpecialEventCosplayListItem : SpecialEventTexButtonObject
{
    [SerializeField]
    private SetBinderTexture complete_tex_;
    //見出しラベル
    [SerializeField]
    private UILabel title_label_;
    //日時ラベル
    [SerializeField]
    private UILabel date_label_;

    public bool is_ready
    {
        get
        {
            // Ready once the main texture has loaded or failed and the complete texture is not
            // mid-load.
            return (tex.Status == SetBinderTexture.LoadStatus.End
            || tex.Status == SetBinderTexture.LoadStatus.Error)
            && (complete_tex_.Status != SetBinderTexture.LoadStatus.Loading);
        }
    }

    public void SetTitleText(string text)
    {
        
    }

    public void SetDateText(string text)
    {

    }

    public void ShowComplete(UnityEngine.MonoBehaviour mono)
    {
        // The coroutine is hosted on the caller's MonoBehaviour; it reloads from the texture's own
        // file_name and calls Apply on the loaded result in the callback.
        mono.StartCoroutine(complete_tex_.LoadTexture(complete_tex_.file_name,
            p =>
            {
                p.Apply();
                return;
            },
            mono));
    }
}
}
