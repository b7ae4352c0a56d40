/*
 * Centers an NGUI scroll view on one of a fixed set of page targets and reports when the move
 * ends. CenterOnPage raises active_center and starts CenterOn. Awake routes the base onFinished to
 * OnCenterFinished, which fires onCenterFinished and then lowers the flag.
 */
using UnityEngine;
using Academy.CharacterDetail;

namespace Academy.CharacterDetail
{
[RequireComponent(typeof(UIScrollView))]
public class CharacterDetailUICenterOnChild : UICenterOnChild{

    [System.Serializable]
    public class CenterObject
    {
        public Transform center_;
        public int index_;
    }

    [SerializeField] private CenterObject[] center_list;
    public SpringPanel.OnFinished onCenterFinished;
    /// <summary>
    /// True from CenterOnPage until the spring motion finishes.
    /// </summary>
    private bool active_center_;

    public bool active_center
    {
        get{return active_center_;}
    }

    public Transform GetTargetTransform(int page)
    {
        return center_list[page].center_;
    }

    public void CenterOnPage(int page)
    {
        active_center_ = true;
        CenterOn(center_list[page].center_);
    }

    public void SwapList(int in_index)
    {
        // Leaves the order alone when entry 0 already carries in_index; otherwise swaps entries 0
        // and 1, so center_list needs at least two entries.
        if(center_list[0].index_ == in_index) return;

        var temp = center_list[0];
        center_list[0] = center_list[1];
        center_list[1] = temp;
    }
    private void OnCenterFinished()
    {
        if (onCenterFinished != null)
        {
            // Runs while active_center still reads true; the flag drops only afterwards.
            onCenterFinished();
        }
        active_center_ = false;
    }

    private void Awake()
    {
        onFinished = OnCenterFinished;
        active_center_ = false;
    }

    private void OnDestroy()
    {
        onFinished = null;
        onCenterFinished = null;
        center_list = null;
    }
}
}
