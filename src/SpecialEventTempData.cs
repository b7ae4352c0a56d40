/*
 * Singleton binary save record for special-event state, kept under the name "event_data" through
 * TempSaveBinaryFileBase. Instace creates and loads it on first access, and the flag setters write
 * data_ and call Save at once. Data is a fixed-size struct of date, time and short flag fields
 * that StructConverter turns into bytes and back.
 */
using UnityEngine;
using System;
using ValueType = StructConverter.FixedSizeAttribute;

public class SpecialEventTempData : TempSaveBinaryFileBase
{
	public Data	data_;

	#region Singleton
	static private SpecialEventTempData	instace_;

	private SpecialEventTempData() : base("event_data")
	{
	}

	public static SpecialEventTempData Instace
	{
		get {
			if (instace_ == null) {
				instace_ = new SpecialEventTempData();
				instace_.Load();
			}
			return instace_;
		}
	}

	public override int dataSize
	{
		get {return StructConverter.GetDataSize<Data>( data_);}
	}
	#endregion

	#region Special Event
	public void SetHaveSpecialPrint(bool have)
	{
		// Flags are stored as shorts, with 1 for true and 0 for false.
		data_.flag_have_event_special_print_ = (short)((have)? 1 : 0);
		Save();
	}

	public bool IsOneMoreSpecialEventPrint()
	{
		// True only when flag_recobary_sp_print_ is exactly 1 and flag_got_event_reward_ is 0.
		return (data_.flag_recobary_sp_print_ == 1  &&  data_.flag_got_event_reward_ == 0);
	}

	public void ResetFlag()
	{
		data_.flag_recobary_sp_print_	= 0;
		data_.flag_got_event_reward_	= 0;
		data_.flag_have_event_special_print_ = 0;
		Save();
	}

	public bool IsChangeDate()
	{
		DateTime time = DateTime.Today;

		// Year, month and day are each compared on their own, so the result is true if any part of
		// today exceeds the stored part; after Initialize all three are 0, so any date gives true.
		return (time.Year > data_.date_y_  ||
				time.Month > data_.date_m_  ||
				time.Day > data_.date_d_);
	}

	public bool IsEqualDate()
	{
		DateTime time = DateTime.Today;

		return (time.Year == data_.date_y_ &&
				time.Month == data_.date_m_ &&
				time.Day == data_.date_d_);
	}
	#endregion

	#region Override Functions.
	public override void Initialize()
	{
		data_.event_version_ = 0;

		data_.date_y_ = 0;
		data_.date_m_ = 0;
		data_.date_d_ = 0;

		data_.time_h_ = 0;
		data_.time_m_ = 0;
		data_.time_s_ = 0;

		data_.flag_read_event_story_ = 0;
		data_.flag_recobary_sp_print_ = 0;
		data_.flag_got_event_reward_ = 0;
		data_.flag_have_event_special_print_ = 0;
	}

	protected override byte[] GetDataBytes()
	{
		return StructConverter.GetBytes<Data>( data_);
	}

	protected override void SetDataBytes(byte[] bin)
	{
		StructConverter.SetBytes<Data>( out data_, bin);
	}

	/// <summary>
	/// The ValueType sizes add up to 32 bytes: 8 for the date, 8 for the time fields and dummy_01_,
	/// 10 for the five flags, 2 for event_version_ and 4 for dummy_02_.
	/// </summary>
	public struct Data
	{
	    [ValueType(4)]		public int	date_y_;
	    [ValueType(2)]		public short date_m_;
	    [ValueType(2)]		public short date_d_;

	    [ValueType(2)]		public short time_h_;
	    [ValueType(2)]		public short time_m_;
	    [ValueType(2)]		public short time_s_;
	    [ValueType(2)]		public	short	dummy_01_;

		[ValueType(2)]		public	short	flag_read_event_story_;
		[ValueType(2)]		public	short	flag_recobary_sp_print_;
		[ValueType(2)]		public short flag_got_event_reward_;
		[ValueType(2)]		public short flag_have_event_special_print_;
		[ValueType(2)]		public short flag_already_clear_sp_print_;

		[ValueType(2)]		public	short	event_version_;
		[ValueType(4)]		public	int		dummy_02_;
	}

	#endregion
}
