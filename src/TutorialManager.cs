/*
 * Runs the opening sequence once from Start: freezes time, shows a first monologue, pans the
 * camera to the snail and back, shows a second monologue, then unlocks the inventory, resumes time
 * and turns on camera follow, snail fading, the music playlist and the pause button. Other scripts
 * read the static IsInventoryLocked flag in the meantime. Once time is frozen, waits use realtime
 * or per-frame yields so they keep running at timeScale 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class TutorialManager : MonoBehaviour
{
    [Header("镜头设置")]
    public MonoBehaviour cameraFollowScript;
    // 全局静态开关！其他脚本一查它，就知道能不能操作了！
    public static bool IsInventoryLocked = true;

    private Vector3 initialCameraOffset;
    private Camera mainCam;
    private Transform player;
    private Transform snail;

    private string[] linesPart1 = new string[] {
        "嘶……头好痛....这里哪？我不是躺在床上刷手机吗？",
    };

    private string[] linesPart2 = new string[] {
        "我的发！这么大一只蜗牛，它是吃金坷垃长大的吗？",
        "难道...果然，当时刷X乎的时候，就刷到这个问题，自己现在真有百亿了！",
        "先溜为敬！被这玩意儿碰一下估计可以直接吃席了。",
        "小心别被蜗牛追上，还得注意路上那些看上我钱财的匪徒。",
        "不过也可以消灭那些匪徒来获得经验值，但要时刻注意左上角的生命值和精神值。",
        "娱乐设施和一些道具可以恢复精神值，生命值则可以通过升级和一些道具来进行恢复。",
        "路上应该会碰到不少随机事件，都去尝试了解一下吧！",
    };

    void Start()
    {
        StartCoroutine(TutorialSequence());
    }

    IEnumerator TutorialSequence()
    {
        IsInventoryLocked = true; 


        // 稍微等 0.1 秒，确保所有 Instance 和对象都已经加载（Awake/Start）好
        yield return new WaitForSeconds(0.1f);

        player = GameObject.FindGameObjectWithTag("Player")?.transform;
        snail = GameObject.FindGameObjectWithTag("Snail")?.transform;
        mainCam = Camera.main;
        if(player == null || snail == null || mainCam == null)
        {   
            // If the player, snail or main camera cannot be found the sequence stops here, before
            // time is frozen, with the inventory still locked.
            yield break;
        }

        // Kept so each pan frames its target the way the camera frames the player now.
        initialCameraOffset = mainCam.transform.position - player.position;

        // 冻结时间！
        Time.timeScale = 0f;

        // Disabled so the follow script does not move the camera during the pans.
        if (cameraFollowScript != null) cameraFollowScript.enabled = false;

        bool part1Finished = false;
        // The callback sets the flag that the loop below polls each frame.
        UIManager.Instance.monologueController.ShowMonologue(linesPart1, () => { part1Finished = true; });
        while (!part1Finished) yield return null;

        // ==================== 认识环境：摄像机飞速扫过去 ====================
        yield return StartCoroutine(PanCamera(snail.position));      // 镜头摇到蜗牛
        // A realtime wait, since a scaled wait would not finish at timeScale 0.
        yield return new WaitForSecondsRealtime(2f);              // 停留2秒让玩家看清楚
        yield return StartCoroutine(PanCamera(player.position));     // 镜头摇回玩家

        bool part2Finished = false;
        UIManager.Instance.monologueController.ShowMonologue(linesPart2, () => { part2Finished = true; });
        while (!part2Finished) yield return null;

        // 独白彻底结束，解除背包封印！
        IsInventoryLocked = false;
        Debug.Log("<color=green>[教学] 独白结束，背包已解锁。</color>");

        Time.timeScale = 1f;
        if (cameraFollowScript != null) cameraFollowScript.enabled = true;

        BuildingFader.allowSnailFade = true;

        // 通知 AudioManager 教程结束，开启剧本之旅
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.StartGlobalPlaylist();
        }

        if (UIManager.Instance?.hudController?.pauseButton != null)
        {
            UIManager.Instance.hudController.pauseButton.SetActive(true);
        }
    }

    IEnumerator PanCamera(Vector3 targetWorldPos)
    {
        Vector3 startPos = mainCam.transform.position;
        Vector3 endPos = targetWorldPos + initialCameraOffset;
        float duration = 0.8f; // 摇镜头的时间
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime; // 当前的 unscaledDeltaTime 才能在冻结中运作
            // Example: at elapsed 0.4, t = SmoothStep(0, 1, 0.5) = 0.5, with the movement easing
            // in and out at both ends.
            float t = Mathf.SmoothStep(0, 1, elapsed / duration);
            mainCam.transform.position = Vector3.Lerp(startPos, endPos, t);
            yield return null;
        }
        mainCam.transform.position = endPos;
    }
}
