using System;
using System.Collections.Generic;
using API;

namespace Academy.Prophecy{
  /// <summary>
  /// A prophecy list kept in an encrypted JSON file between visits. cache_unixtime is the server
  /// time of the last fetch; 0 means nothing was fetched yet, so the next reply replaces the list.
  /// </summary>
  public class ProphecyBaseListCacheData
  {
    public long cache_unixtime = 0;
  }

  /// <summary>
  /// 占い中リストのキャッシュ
  /// </summary>
  public class ProphecyNowListCacheData : ProphecyBaseListCacheData
  {
    public List<PredictionData> data = new List<PredictionData>();
  }

  /// <summary>
  /// 結果待ちリストのキャッシュ
  /// </summary>
  public class ProphecyWaitListCacheData : ProphecyBaseListCacheData
  {
    public List<AnswerWaitDataList> data = new List<AnswerWaitDataList>();
  }

  /// <summary>
  /// 過去の占いリストのキャッシュ
  /// </summary>
  public class ProphecyOldListCacheData : ProphecyBaseListCacheData
  {
    public List<OldAnswerDataList> data = new List<OldAnswerDataList>();
  }

  /// <summary>
  /// 質問付き占いリストのキャッシュ
  /// </summary>
  public class ProphecyQueListCacheData : ProphecyBaseListCacheData
  {
    public List<QueAnswerDataList> data = new List<QueAnswerDataList>();
  }
}
