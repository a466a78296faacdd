using System;
using TORBENIA.MES.ExperienceData;
using TORBENIA.MES.GameStateManagement;
using TORBENIA.MES.CommonCode;
using Random = UnityEngine.Random;
using UnityEngine;

/// <summary>
/// This class has no members and no behavior.
/// </summary>
public class LiftyCar : MonoBehaviour
{
}
