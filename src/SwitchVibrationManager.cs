/*
 * Declares a component singleton with no members of its own.
 */
using UnityEngine;

public class SwitchVibrationManager : SingletonMonoBehaviour<SwitchVibrationManager> {



}
