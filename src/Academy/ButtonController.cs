/*
 * Keeps a list of ButtonTemplate instances and moves them all together through layers held in each
 * button's int flag. A flag of exactly 1 enables a button's collider, and any other value disables
 * it. Buttons add themselves in Awake and remove themselves in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Academy
{
	namespace UI
	{
		public class ButtonController : MonoBehaviour
		{
			List<ButtonTemplate> button_list_ = new List<ButtonTemplate>();

			//---
			public void ResetButtonFlagAll()
			{
				foreach(var button in button_list_)
				{
					button.flag = 1;
					button.ColliderActive();
				}
			}
			//---
			public void OutButtonFlagAll()
			{
				foreach(var button in button_list_)
				{
					button.flag = 0;
					button.ColliderActive();
				}
			}
			//---
			public void NextLayer()
			{
				foreach(var button in button_list_)
				{
					// Shifting left sends every button one layer deeper: 1 becomes 2 and its
					// collider turns off, while 0 stays 0.
					button.flag = button.flag << 1;
					button.ColliderActive();
				}
			}
			//---
			public void BackLayer()
			{
				foreach(var button in button_list_)
				{
					// Shifting right undoes NextLayer: 2 becomes 1 and reactivates, while 1 drops
					// to 0 and stays out until a reset.
					button.flag = button.flag >> 1;
					button.ColliderActive();
				}
			}
			//---
			public void AddButtonList(ButtonTemplate button)
			{
				// A button listed twice would be shifted twice per layer call, so it is added only
				// once.
				if(! button_list_.Contains(button))
				{
					button_list_.Add(button);
				}
			}
			//--- リストから取り除く
			public void SimpleRemoveButtonList(ButtonTemplate button)
			{
				if(button_list_.Contains(button))
				{
					button_list_.Remove(button);
				}
			}
			//--- コンストラクタでAddButtonListしたスクリプトの場合には「コンストラクタ」で呼ばれたスクリプトで呼ぶこと
			public void RemoveButtonList(ButtonTemplate button)
			{
				if(button_list_.Contains(button))
				{
					//参照クリア(使い回されると挙動がおかしくなるので明示的に)
					button.SetDelegate(null);
					button.SetAtlas(null);
					button_list_.Remove(button);
					button = null;
				}
			}

			public void RemoveAllButton()
			{
				// Clears each registered button's delegate and atlas but leaves it in the list.
				foreach (var button in button_list_){
					button.SetDelegate(null);
					button.SetAtlas(null);
				}
			}
		}
    }
}
