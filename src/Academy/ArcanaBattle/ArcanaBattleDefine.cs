/*
 * Defines the status effects an arcana can carry in battle. It also defines the resume states for
 * re-entering a battle flow, grouped into start, end-API, roulette and capture phases.
 */
namespace Academy.ArcanaBattle
{
	/// <summary>
	/// アルカナの状態
	/// </summary>
	public enum ArcanaStatus
	{
		/// <summary>
		/// Names and order match SkillType from None through AutoRecover, so each integer value
		/// names the same entry in both enums.
		/// </summary>
		None,
		Miss,
		Arousal,
		Poison,
		DeadlyPoison,
		Paralysis,
		Threat,
		Sleep,
		Curse,
		Bewitching,
		Admire,
		PoisonCure,
		DeadlyPoisonCure,
		ParalysisCure,
		ThreatCure,
		SleepCure,
		CurseCure,
		BewitchingCure,
		AdmireCure,
		PowDown,
		DefDown,
		AgiDown,
		BeautyDown,
		AvoidanceDown,
		CounterDown,
		ChargeDown,
		PowUp,
		DefUp,
		AgiUp,
		BeautyUp,
		AvoidanceUp,
		CounterUp,
		ChargeUP,
		Recovery,
		Resuscitation,
		Guard,
		BarrierAttack,
		BarrierRemoval,
		BarrierRepair,
		CriticalDown,
		CriticalUp,
		Rewind,
		AutoRecover,
	}

    /// <summary>
    /// バトルを続行できる遷移場所で使用しているステートの種類
    /// </summary>
    public enum BattleResumeState
    {
        None,

        Start,
        Battle,
        InBattle,
        Continue,

        EndAPIStart,
        EndAPIResult,

        RouletteStart,
        RouletteLottery,
        RouletteResult,

        CaptureResult
    }
}
