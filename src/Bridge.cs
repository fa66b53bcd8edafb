/*
 * A scene component with no behaviour beyond its BaseBehaviour base.
 */
using Core.Audio;
using Core.Utils;
using UnityEngine;

public class Bridge : BaseBehaviour
{
}
