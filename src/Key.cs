/*
 * Handles picking up the key. The first time the player touches it, the key is marked as collected
 * in save data and a key-collected game event and an analytics event are sent. The pickup then
 * plays its ascend animation and a sound, and destroys itself when the animation finishes.
 */
using Core.Utils;
using Core.Audio;
using Core.Analytics;

public class Key : BaseBehaviour
{
    private const string ANIM_GIFTBOXHOVER = "GiftBoxHover";
    private const string ANIM_GIFTBOXASCEND = "GiftBoxAscend";
    private const string ANIM_GIFTBOXSPAWN = "GiftBoxSpawn";

    private const string PLAYER_TAG = "Player";

    [UnityEngine.SerializeField] private UI.UIAnimator m_anim;
    /// <summary>
    /// Set on the first player contact, so further trigger entries during the ascend animation are
    /// ignored.
    /// </summary>
    private bool m_ascending;
    
    /// <summary>
    /// Only the player collider counts, once; the pickup still plays its ascend animation and sound
    /// even when the key was already collected.
    /// </summary>
    private void OnTriggerEnter(UnityEngine.Collider other)
    {
        if (other.tag == PLAYER_TAG && !m_ascending)
        {
            m_ascending = true;
            // Once this save flag is true, later pickups skip the save write, the game event and
            // the analytics event.
            bool keyCollected = SaveDataManager.GetBool("prehistoric_key_has_been_collected");
            if (!keyCollected)
            {
                PlankServerObjects.PlankGameSettings settings = PlankGameSettingsManager.Instance.GetGameSettings();

                SaveDataManager.SetBool("prehistoric_key_has_been_collected", true);
                GameEvents.SendKeyCollectedEvent();

                // With level settings enabled, the analytics event carries the current level
                // number. Otherwise a plain event is sent.
                if (settings.levelSettings.enabled)
                {
                    Dispatcher.SendEvent("levels_key_collected", "level_number", MonoSingleton<LevelManager>.Instance.levelNumber);
                }
                else
                {
                    Dispatcher.SendEvent("key_collected");
                }
            }

            // The object is destroyed only once the ascend animation finishes.
            m_anim.PlayAnimation(
            ANIM_GIFTBOXASCEND,
            delegate
            {
                Destroy(gameObject);
            });

            MonoSingleton<AudioManager>.Instance.PlayOneShot(AudioClips.BONUS_GIFT_COLLECTED, AudioChannels.CHANNEL_SFX, 1f);
        }
    }
}
