using Core.Audio;
using Core.Utils;
using UnityEngine;

/// <summary>
/// A gift box on a platform: walking into it makes the bonus prize available.
/// </summary>
public class Prize : BaseBehaviour
{
    private const string PLAYER_TAG = "Player";

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == PLAYER_TAG)
        {
            SaveDataManager.SetBool("bonus_prize_available", true);
            GameEvents.SendBonusCollectedEvent();
            AudioManager.Instance.PlayOneShot(AudioClips.BONUS_GIFT_COLLECTED, AudioChannels.CHANNEL_SFX, 1f);
            Destroy(gameObject);
        }
    }
}
