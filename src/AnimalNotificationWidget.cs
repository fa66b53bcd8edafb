/*
 * Counts down the platforms left before a given platform and shows that number next to an animal's
 * image. Configure sets the target platform and sprite, and Update recomputes the count every
 * frame. When the count reaches zero, the widget plays its out animation and destroys itself on
 * completion; it is also destroyed as soon as the game ends.
 */
using Core.Utils;
using UnityEngine;
using UI;
using UnityEngine.UI;

public class AnimalNotificationWidget : BaseBehaviour
{
    private const string ANIM_ANIMALRESCUEPREVIEWIN = "AnimalRescuePreviewIn";
    private const string ANIM_ANIMALRESCUELOOP = "AnimalRescueLoop";
    private const string ANIM_ANIMALRESCUEPREVIEWOUT = "AnimalRescuePreviewOut";

    [SerializeField]
    private UIAnimator m_anim;

    [SerializeField]
    private Text m_numberText;

    [SerializeField]
    private Image m_image;

    private int m_platformNum;
    private int m_numLeft;
    private bool m_isDestroying = false;
    private PlayerModelAccessor m_accessor;

    protected override void Awake()
    {
        base.Awake();

        GameEvents.GameOver += Die;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameEvents.GameOver -= Die;
    }

    public void Configure(int platformNumber, string animalID)
    {
        m_accessor = InventoryItemThemeManager.Instance.GetItemInformation(animalID) as PlayerModelAccessor;

        m_image.sprite = m_accessor.displayImage;

        m_platformNum = platformNumber;
        m_numLeft = m_platformNum - Gameplay.Instance.GetNumPlatforms();
    }

    protected override void Update()
    {
        base.Update();

        // This overwrites the value from Configure every frame. For example, with a target of
        // platform 10 and 7 platforms so far, 10 − 7 − 1 shows 2.
        m_numLeft = m_platformNum - Gameplay.Instance.GetNumPlatforms() - 1;

        // m_isDestroying keeps the out animation from restarting on each later frame while it
        // plays; the count text stops updating from then on.
        if (m_numLeft <= 0 && !m_isDestroying)
        {
            m_isDestroying = true;
            m_anim.PlayAnimation(ANIM_ANIMALRESCUEPREVIEWOUT, Die);
        }
        else
        {
            m_numberText.text = m_numLeft.ToString();
        }
    }

    private void Die()
    {
        Destroy(gameObject);
    }
}
