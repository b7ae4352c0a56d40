/// <summary>
/// Holds a story position and its sound state in a fixed-layout struct: chapter, part, read index,
/// BGM and ME fade and volume, version, tutorial read index and two 128-sized cue names.
/// TempSaveBinaryFileBase saves the struct, and StructConverter turns it into bytes and back.
/// Initialize sets chapter and part to -1 and the other fields to zero or empty.
/// </summary>
public class StoryTempData : TempSaveBinaryFileBase {
  public struct Data {
    /// <summary>
    /// The declared sizes add up to 288: seven 4-sized ints, two 2-sized shorts and two 128-sized
    /// strings.
    /// </summary>
    [StructConverter.FixedSize(4)]
    public int chapter_;
    [StructConverter.FixedSize(4)]
    public int part_;
    [StructConverter.FixedSize(4)]
    public int read_index_;
    [StructConverter.FixedSize(4)]
    public int bgm_fo_;
    [StructConverter.FixedSize(4)]
    public int bgm_vol_;
    [StructConverter.FixedSize(4)]
    public int me_fo_;
    [StructConverter.FixedSize(4)]
    public int me_vol_;
    [StructConverter.FixedSize(2)]
    public short version_;
    [StructConverter.FixedSize(2)]
    public short tutorial_mode_read_index_;
    [StructConverter.FixedSize(128)]
    public string bgm_name_;
    [StructConverter.FixedSize(128)]
    public string me_name_;
  }
    
  /// <summary>
  /// A struct, so SetDataBytes replaces the whole record at once through its out parameter.
  /// </summary>
  public Data data_;

  public StoryTempData(string filename) : base(filename) {
  }

  public override int dataSize{
    get {
      return StructConverter.GetDataSize<Data>(data_);
    }
  }

  public override void Initialize() {
    data_.chapter_ = -1;
    data_.part_ = -1;
    data_.read_index_ = 0;
    data_.bgm_name_ = string.Empty;
    data_.bgm_fo_ = 0;
    data_.bgm_vol_ = 0;
    data_.me_name_ = string.Empty;
    data_.me_fo_ = 0;
    data_.me_vol_ = 0;
    data_.version_ = 0;
    data_.tutorial_mode_read_index_ = 0;
  }

  protected override byte[] GetDataBytes() {
    return StructConverter.GetBytes<Data>(data_);
  }

  /// <summary>
  /// Every field is overwritten from the byte array, including the names reset by Initialize.
  /// </summary>
  protected override void SetDataBytes(byte[] bin) {
    StructConverter.SetBytes(out data_, bin);
  }
}
