/*
 * Animates a video-glitch material. Update copies the public tuning fields into the shader each
 * frame. A looping coroutine waits 1–1.5 s, runs two short blur bursts 0.15 s apart, and applies a
 * random noise amount for 0.1–0.5 s. It then starts an optional colour reversal without waiting
 * for it. The loop idles frame by frame while material is null. OnDisable stops it, and the next
 * enable resumes the same enumerator.
 */
using UnityEngine;
using System.Collections;
using VideoGlitches;

public class NoiseControl : MonoBehaviour {

  private const string variableNoise = "_NoiseTex";
  private const string variableAmount = "_Amount";
  private const string variableAmplitude = "_Amplitude";
  private const string variableSpeed = "_Speed";
  private const string variableNoiseSpeed = "_NoiseSpeed";
  private const string variableNoiseAmplitude = "_NoiseAmplitude";
  private const string variableThreshold = "_Threshold";
  private const string variableMaxOffset = "_MaxOffset";
  private const string variableThresholdYUV = "_ThresholdYUV";
  private const string variableBlockSize = "_BlockSize";
  private const string variableReversal = "_Reversal";
  private const string variableBlur = "_Blur";

  /// <summary>
  /// The upper bound for the random noise amount; Range limits the inspector value to between 0 and
  /// 1.
  /// </summary>
  [Range(0,1)]//Min 0, max 1
  public float amount = 0.5f;
  public float wait = 1.5f;
  public float amplitude = 0.911f;
  public float speed = 0.624f;
  public float noiseSpeed = 0.648f;
  public float noiseAmplitude = 99.4f;
  public float threshold = 1.0f;
  public float maxOffset = 1.0f;
  public float thresholdYUV = 0.66f;
  public float blur = 0.005061389f;
  public float blockSize = 5.25f;
  /// <summary>
  /// Scales the sine step in RandBlur, so larger values make blur strength swing faster between
  /// steps.
  /// </summary>
  public float blur_power = 1.5f;

  public Material material;

  public float reversal = 0f;
  public bool reversal_active = false;

  IEnumerator coroutine;

  public void SetNoiseTex()
  {
    // Loads the noise texture from Resources through the glitch helper.
    material.SetTexture(variableNoise,VideoGlitchesHelper.LoadTextureFromResources("Textures/Noise256"));
  }

  void Awake()
  {
    coroutine = Loop();
  }

  void Update()
  {
    // All writes are skipped while no material is assigned.
    if(material == null) return;
    material.SetFloat(variableAmplitude,amplitude);
    material.SetFloat(variableSpeed,speed);
    material.SetFloat(variableNoiseSpeed,noiseSpeed);
    material.SetFloat(variableNoiseAmplitude,noiseAmplitude);
    material.SetFloat(variableThreshold,threshold);
    material.SetFloat(variableMaxOffset,maxOffset);
    material.SetFloat(variableThresholdYUV,thresholdYUV);
    material.SetFloat(variableBlockSize,blockSize);
  }

  void OnEnable()
  {
    // Reuses the enumerator from Awake, so re-enabling continues the same loop instead of starting
    // a second one.
    coroutine = coroutine ?? Loop();
    this.StartCoroutine(coroutine);
  }

  void OnDisable()
  {
    this.StopCoroutine(coroutine);
  }

  private IEnumerator Loop () {
    while(true){
      if(material == null){
        yield return null;
        continue;
      }
      // The amount is zeroed at the start of each cycle.
      material.SetFloat(variableAmount, 0);
      yield return new WaitForSeconds(Random.Range(1.0f, 1.5f));
      yield return StartCoroutine(RandBlur());
      yield return new WaitForSeconds(0.15f);
      yield return StartCoroutine(RandBlur());

      yield return StartCoroutine(Noise());
      // Not awaited, so the reversal runs alongside the next cycle's wait.
      StartCoroutine(RandReversal());
    }
  }

  private IEnumerator Noise () {
	  // The float overload returns a value between 0 and amount.
	  material.SetFloat(variableAmount, Random.Range(0,amount));
    yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
	  material.SetFloat(variableAmount, 0);
  }

  private IEnumerator RandReversal () {
    // Does nothing unless reversal_active is set.
    if(!reversal_active)yield break;
	  material.SetFloat(variableReversal, 1);
    yield return new WaitForSeconds(Random.Range(0.1f, 0.5f));
	  material.SetFloat(variableReversal, 0);
  }

  private IEnumerator RandBlur () {

    // The integer overload excludes its maximum, giving 5, 6 or 7 steps.
    int rand = Random.Range(5,8);
    float power = 0.001f;
    for(int i = 0;i < rand;i++){
      material.SetFloat(variableBlur, power);
      // Each step holds for two frames.
      yield return null;
      yield return null;
      // Power grows by sin(i·blur_power)/100. With blur_power 1.5, the steps write 0.001, 0.001,
      // then about 0.011, then about 0.012.
      power += Mathf.Sin(i*blur_power)/100f;
    }
	  // The blur is cleared once the burst ends.
	  material.SetFloat(variableBlur, 0);
  }

}
