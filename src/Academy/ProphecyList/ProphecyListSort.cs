/*
 * Comparison methods for List.Sort over the four prophecy list data types. Each one compares a
 * single key and breaks ties by id, so equal keys still give a repeatable order. Desc methods put
 * larger keys first and break ties with ascending id; Asc methods put smaller keys first and break
 * ties with descending id. Integer keys are compared by subtraction and string date fields by
 * string.Compare, so string keys sort in text order.
 */
namespace Academy.ProphecyList
{
	public class ProphecyListSort
	{
		// 現在受付一覧
		
		// 審判の時が迫った順
		public static int SortNowReleaseDateDesc(API.PredictionData a, API.PredictionData b)
		{
			// Example: a.releaseDate 10 and b.releaseDate 20 give 10, a positive result, so b
			// sorts before a.
			int result = b.releaseDate - a.releaseDate;
			
			return (result == 0) ? ( SortIdAsc(a.id, b.id)) : result;
		}
		
		// 審判の時が遠い順
		public static int SortNowReleaseDateAsc(API.PredictionData a, API.PredictionData b)
		{
			int result = a.releaseDate - b.releaseDate;
			
			return (result == 0) ? ( SortIdDesc(a.id, b.id)) : result;
		}
		
		// 残り時間が長い順
		public static int SortNowTimeLimitDesc(API.PredictionData a, API.PredictionData b)
		{
			// The difference of the time values is cast to int to serve as the result.
			int result = (int)(b.time - a.time);
			
			return (result == 0) ? ( SortIdAsc(a.id, b.id)) : result;
		}
		
		// 残り時間が短い順
		public static int SortNowTimeLimitAsc(API.PredictionData a, API.PredictionData b)
		{
			int result = (int)(a.time - b.time);
			
			return (result == 0) ? ( SortIdDesc(a.id, b.id)) : result;
		}
		
		// 結果発表待ち
		
		// 審判の時が迫った順
		public static int SortWaitReleaseDateDesc(API.AnswerWaitDataList a, API.AnswerWaitDataList b)
		{
			int result = b.releaseDate - a.releaseDate;
			
			return (result == 0) ? ( SortIdAsc(a.id, b.id)) : result;
		}
		
		// 審判の時が遠い順
		public static int SortWaitReleaseDateAsc(API.AnswerWaitDataList a, API.AnswerWaitDataList b)
		{
			int result = a.releaseDate - b.releaseDate;
			
			return (result == 0) ? ( SortIdDesc(a.id, b.id)) : result;
		}
		
		// 残り時間が長い順
		public static int SortWaitTimeLimitDesc(API.AnswerWaitDataList a, API.AnswerWaitDataList b)
		{
			// string.Compare orders the text; a null endDate sorts before any non-null one.
			int result = string.Compare(b.endDate, a.endDate);
			
			return (result == 0) ? ( SortIdAsc(a.id, b.id)) : result;
		}
		
		// 残り時間が短い順
		public static int SortWaitTimeLimitAsc(API.AnswerWaitDataList a, API.AnswerWaitDataList b)
		{
			int result = string.Compare(a.endDate, b.endDate);
			
			return (result == 0) ? ( SortIdDesc(a.id, b.id)) : result;
		}
		
		// 過去になった予言
		
		// 新着順
		public static int SortOldReleaseDateDesc(API.OldAnswerDataList a, API.OldAnswerDataList b)
		{
			int result = b.releaseDate - a.releaseDate;
			
			return (result == 0) ? ( SortIdAsc(a.id, b.id)) : result;
		}
		
		// 審判の時が遠い順
		public static int SortOldReleaseDateAsc(API.OldAnswerDataList a, API.OldAnswerDataList b)
		{
            int result = a.releaseDate - b.releaseDate;
			
			return (result == 0) ? ( SortIdDesc(a.id, b.id)) : result;
		}
		
		// 残り時間が長い順
		public static int SortOldTimeLimitDesc(API.OldAnswerDataList a, API.OldAnswerDataList b)
		{
			int result = string.Compare(b.openAnswerDate, a.openAnswerDate);
			
			return (result == 0) ? ( SortIdAsc(a.id, b.id)) : result;
		}
		
		// 残り時間が短い順
		public static int SortOldTimeLimitAsc(API.OldAnswerDataList a, API.OldAnswerDataList b)
		{
			int result = string.Compare(a.openAnswerDate, b.openAnswerDate);
			
			return (result == 0) ? ( SortIdDesc(a.id, b.id)) : result;
		}

        /// <summary>
        /// Orders old entries by questionEndDate text, latest first, with ties in ascending id
        /// order.
        /// </summary>
        public static int SortOldEndDateDesc(API.OldAnswerDataList a, API.OldAnswerDataList b)
        {
            int result = string.Compare(b.questionEndDate, a.questionEndDate);

            return (result == 0) ? (SortIdAsc(a.id, b.id)) : result;
        }

        public static int SortOldEndDateAsc(API.OldAnswerDataList a, API.OldAnswerDataList b)
        {
            int result = string.Compare(a.questionEndDate, b.questionEndDate);

            return (result == 0) ? (SortIdDesc(a.id, b.id)) : result;
        }

        /// <summary>
        /// Orders the que list by release date, larger first, with ties in ascending id order.
        /// </summary>
        public static int SortQueReleaseDateDesc(API.QueAnswerDataList a, API.QueAnswerDataList b)
        {
            int result = b.releaseDate - a.releaseDate;

            return (result == 0) ? (SortIdAsc(a.id, b.id)) : result;
        }
        
        public static int SortQueReleaseDateAsc(API.QueAnswerDataList a, API.QueAnswerDataList b)
        {
            int result = a.releaseDate - b.releaseDate;

            return (result == 0) ? (SortIdDesc(a.id, b.id)) : result;
        }

        public static int SortQueEndDateDesc(API.QueAnswerDataList a, API.QueAnswerDataList b)
        {
            int result = string.Compare(b.questionEndDate, a.questionEndDate);

            return (result == 0) ? (SortIdAsc(a.id, b.id)) : result;
        }

        public static int SortQueEndDateAsc(API.QueAnswerDataList a, API.QueAnswerDataList b)
        {
            int result = string.Compare(a.questionEndDate, b.questionEndDate);

            return (result == 0) ? (SortIdDesc(a.id, b.id)) : result;
        }


        /// <summary>
        /// Tie-breakers: SortIdAsc is negative when a is smaller, and SortIdDesc reverses that.
        /// Example: ids 3 and 7 give -4 ascending and 4 descending.
        /// </summary>
        public static int SortIdAsc(int a, int b)
        {
            return a - b;
        }

        public static int SortIdDesc(int a, int b)
        {
            return b - a;
        }
    }
}
