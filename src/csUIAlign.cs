using System;
using UnityEngine;

/// <summary>
/// Aligns a group of UI objects (the score board, the booster row).
/// </summary>
public class csUIAlign : MonoBehaviour
{
	public void Recalc(bool bFlag)
	{
		throw new NotImplementedException("issue 5: csUIAlign.Recalc: the alignment rule and the meaning of its flag are not in the code");
	}
}
