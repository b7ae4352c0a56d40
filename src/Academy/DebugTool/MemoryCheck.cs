/*
 * Shows Mono heap and total memory as used over reserved megabytes on two labels. The labels
 * refresh every frame, and the object survives scene loads.
 */
namespace Academy.DebugTool
{
	using UnityEngine;

	//=====================================
	/// <summary>
	/// メモリー情報表示用.
	/// </summary>
	//=====================================
	public class MemoryCheck : MonoBehaviour
	{
		private float mono_used_;
		private float mono_size_;
		private float total_used_;
		private float total_size_;

        [SerializeField]
        private UILabel mono_label_;
		[SerializeField]
		private UILabel total_label_;

		// Use this for initialization
		void Start()
		{
			// Keeps the display alive across scene changes.
			Object.DontDestroyOnLoad(this);
		}

		// Update is called once per frame
		void Update()
		{
			mono_used_ = Profiler.GetMonoUsedSize();
			mono_size_ = Profiler.GetMonoHeapSize();
			total_used_ = Profiler.GetTotalAllocatedMemory();
			total_size_ = Profiler.GetTotalReservedMemory();
			// Bytes become megabytes by dividing by 1024 twice, printed with two decimals. For
			// example, 52428800 bytes shows as 50.00.
			string mono_info = "Mono " +
			                   (mono_used_ / 1024 / 1024.0f).ToString("f2") +
			                   " / " +
			                   (mono_size_ / 1024 / 1024.0f).ToString("f2") +
			                   " MB";
			string total_info = "Total " +
			                    (total_used_ / 1024 / 1024.0f).ToString("f2") +
			                    " / " +
			                    (total_size_ / 1024 / 1024.0f).ToString("f2") +
			                    " MB";

            mono_label_.text = mono_info;
            total_label_.text = total_info;
		}
	}
}
