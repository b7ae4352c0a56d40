/*
 * Lists five view modes, with implicit values 0 through 4.
 */
namespace Academy.Friend {
	/// <summary>
	/// 表示モード
	/// </summary>
	public enum ViewMode {
		kViewModeFBA,
		kViewModeUserData,
		kViewModeDegreeData,
		kViewModeFBAOpen,
		kViewModeSelect,
	}
}
