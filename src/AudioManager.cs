/*
 * A single persistent instance plays sound effects and chooses background music every frame from
 * game state. The order is boss fight, then group combat, then the player within 100 units of an
 * active snail, and otherwise a rotating relaxed playlist. Update looks up the tagged Player and
 * Snail objects whenever its references are null, and each scene load clears those references. A
 * manual looping PlayBGM or a StopBGM turns automatic selection off until StartGlobalPlaylist
 * turns it back on. Music and effect volumes are kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; every later copy destroys itself in Awake.
    /// </summary>
    public static AudioManager Instance;

    [Header("音频源")]
    public AudioSource bgmSource;
    public AudioSource sfxSource;

    [Header("音效")]
    public AudioClip sfxBuyItem;
    public AudioClip sfxUIClick;

    [Header("音量设置 (0-1)")]
    public float musicVolume = 0.5f;
    public float sfxVolume = 0.5f;

    [Header("智能 BGM 系统")]
    public AudioClip[] relaxedBGMPlaylist;
    public AudioClip tenseBGM;
    public AudioClip combatBGM;
    public AudioClip bossBGM;

    public enum BGMState { None, Relaxed, Tense, Combat, Boss }
    [HideInInspector] public BGMState currentBGMState = BGMState.None;

    /// <summary>
    /// Position in relaxedBGMPlaylist of the track to play next; it wraps back to 0 after the last
    /// track.
    /// </summary>
    private int currentRelaxedIndex = 0;
    public bool autoBGMEnabled = true;

    // 自动追踪目标
    private Transform playerTarget;
    private Transform snailTarget;
    private PlayerCombat playerCombat;

    /// <summary>
    /// Turns true only when the combat queue has entries and a current target exists, and turns
    /// false only when the queue is empty; otherwise it keeps its last value.
    /// </summary>
    private bool isGroupCombatActive = false; // 阶段性战斗锁

    void Awake()
    {
        // The surviving instance is kept across scene loads and reads the saved volumes before any
        // music starts.
        if (Instance == null) { Instance = this; DontDestroyOnLoad(gameObject); LoadVolume(); }
        else Destroy(gameObject);
    }
    

    void Update()
    {
        if (!autoBGMEnabled) return;

        // 💡 健壮性保护：
        // 1. 确保能稳稳抓到场景里的主角和蜗牛（即使每次切换场景，它们的对象实例都会变）
        if (playerTarget == null)
        {
            // The tag search runs only while the reference is null, so the lookup cost is paid
            // until the object is found.
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null) { playerTarget = p.transform; playerCombat = p.GetComponent<PlayerCombat>(); }
        }
        if (snailTarget == null)
        {
            GameObject s = GameObject.FindGameObjectWithTag("Snail");
            if (s != null) snailTarget = s.transform;
        }

        // 2. 阶段性战斗判定：
        if (playerCombat != null)
        {
            if (playerCombat.combatQueue.Count == 0) 
            {
                isGroupCombatActive = false; // 清场后解除战斗压制
            }
            else if (playerCombat.currentTarget != null)
            {
                isGroupCombatActive = true; // 找到敌人才开启战斗BGM锁
            }
            // 这样哪怕有拿劈柴的农民过来送货(currentTarget为空)，也不会被误判为停止战斗
        }

        // Boss wins over Combat, Combat over Tense, and Tense over Relaxed. For example, a snail
        // 80 units away gives Tense, while one 120 units away or inactive gives Relaxed.
        BGMState nextState = BGMState.Relaxed;

        if (playerCombat != null && playerCombat.isBossCombat) nextState = BGMState.Boss;
        else if (isGroupCombatActive) nextState = BGMState.Combat;
        else if (playerTarget != null && snailTarget != null && snailTarget.gameObject.activeInHierarchy)
        {
            if (Vector3.Distance(playerTarget.position, snailTarget.position) <= 100f)
                nextState = BGMState.Tense;
        }

        // The music changes only when the state changes. Relaxed tracks are not looped, so once a
        // relaxed track ends, the next one in the playlist starts here.
        if (nextState != currentBGMState) SwitchBGMState(nextState);
        else if (currentBGMState == BGMState.Relaxed && bgmSource != null && !bgmSource.isPlaying) PlayNextRelaxedBGM();
    }

    private void SwitchBGMState(BGMState newState)
    {
        currentBGMState = newState;
        switch (newState)
        {
            // If the clip is missing, the state still updates but the music that was already
            // playing keeps going.
            case BGMState.Boss: if (bossBGM != null) PlayBGM(bossBGM, true, false); break;
            case BGMState.Combat: if (combatBGM != null) PlayBGM(combatBGM, true, false); break;
            case BGMState.Tense: if (tenseBGM != null) PlayBGM(tenseBGM, true, false); break;
            case BGMState.Relaxed: PlayNextRelaxedBGM(); break;
        }
    }

    private void PlayNextRelaxedBGM()
    {
        if (relaxedBGMPlaylist == null || relaxedBGMPlaylist.Length == 0) return;
        AudioClip nextTrack = relaxedBGMPlaylist[currentRelaxedIndex];
        // With 3 tracks and index 2, track 2 plays and the index returns to 0.
        currentRelaxedIndex = (currentRelaxedIndex + 1) % relaxedBGMPlaylist.Length;
        // A null entry plays nothing but still advances the index.
        if (nextTrack != null) PlayBGM(nextTrack, false, false); // 💡 不设manual，让它正常排队
    }

    /// <summary>
    /// No computed state is ever None, so resetting to None forces the next Update to call
    /// SwitchBGMState.
    /// </summary>
    public void StartGlobalPlaylist() { autoBGMEnabled = true; currentBGMState = BGMState.None; }

    public void PlaySFX(AudioClip clip, float volumeMultiplier = 1f) // 音量乘法系数
    {
        // Null clips are ignored. The final volume is the global effect volume times the
        // multiplier, so 0.5 × 2 gives 1.
        if (clip == null) return;
        // 乘一下全局音效音量和传入的系数
        sfxSource.PlayOneShot(clip, sfxVolume * volumeMultiplier);
    }

    public void PlayBGM(AudioClip clip, bool loop = true, bool isManualCall = true)
    {
        // A request for the clip that is already playing does nothing, so repeated calls do not
        // restart the track.
        if (bgmSource.clip == clip && bgmSource.isPlaying) return;
        // Only manual looping requests turn off automatic music. A manual one-shot track leaves it
        // on.
        if (isManualCall && loop) autoBGMEnabled = false;
        bgmSource.clip = clip; bgmSource.loop = loop; bgmSource.volume = musicVolume; bgmSource.Play();
    }

    public void StopBGM() { autoBGMEnabled = false; bgmSource.Stop(); }

    public void SetMusicVolume(float value) { musicVolume = value; bgmSource.volume = musicVolume; PlayerPrefs.SetFloat("MusicVolume", value); }
    /// <summary>
    /// The effect volume is not applied to sfxSource. PlaySFX reads it for each sound it plays.
    /// </summary>
    public void SetSFXVolume(float value) { sfxVolume = value; PlayerPrefs.SetFloat("SFXVolume", value); }
    /// <summary>
    /// If nothing has been saved yet, both volumes default to 0.5.
    /// </summary>
    private void LoadVolume() { musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f); sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 0.5f); if (bgmSource != null) bgmSource.volume = musicVolume; }

    // 💡 注册场景切换监听器
    void OnEnable() { SceneManager.sceneLoaded += OnSceneLoaded; }
    /// <summary>
    /// Unsubscribing stops callbacks from reaching a disabled or destroyed instance.
    /// </summary>
    void OnDisable() { SceneManager.sceneLoaded -= OnSceneLoaded; }

    // 💡 每次跨场景，无论是在主界面还是存档场景，直接粗暴重置所有内部引用，迫使音频系统重新绑定新的 Player 和 Snail
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        playerTarget = null;
        snailTarget = null;
        playerCombat = null;
        // The next Update then finds the new scene's objects and recomputes the state from
        // scratch.
        isGroupCombatActive = false; // 顺便把战斗锁也清了，防止切场景时还在播战斗BGM

        // 💡 注意：这里不要 return！直接判断场景里是不是有玩家
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        // In a scene with no Player, automatic music and the current state are left as they were.
        if (playerObj != null)
        {
            // 只要发现了玩家，就激活循环，并立刻请求一个新的放松BGM
            StartGlobalPlaylist();
        }
    }

}
