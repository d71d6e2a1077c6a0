using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Star chest effect, added to an instantiated chest by BoardEffects.CollectRubyEffect. The chest
/// opens, then one big booster per new star flies from it to its star position, with a bonus
/// effect on arrival. The chest removes itself at the end; Init returns how long all that takes.
/// </summary>
public class Chest : MonoBehaviour
{
	const float OPEN_TIME = 0.5f;
	const float STAR_INTERVAL = 0.3f;
	const float FLY_TIME = 0.7f;
	const float BONUS_EFFECT_TIME = 2.0f;

	public float Init(int newStarsCount, IList<Vector3> starPositions, int startPosIndex,
		GameObject prefabBigBooster, GameObject prefabBonusEffect)
	{
		int count = 0;
		for(int i = 0; i < newStarsCount; i++)
		{
			int index = startPosIndex + i;
			if(starPositions == null || index < 0 || index >= starPositions.Count)
			{
				break;
			}
			FlyBooster(starPositions[index], OPEN_TIME + STAR_INTERVAL * i, prefabBigBooster, prefabBonusEffect);
			count++;
		}

		float duration = OPEN_TIME + (count > 0 ? STAR_INTERVAL * (count - 1) + FLY_TIME : 0f);
		Destroy(gameObject, duration);
		return duration;
	}

	//------------------------------------
	void FlyBooster(Vector3 endPosition, float delay, GameObject prefabBigBooster, GameObject prefabBonusEffect)
	{
		// Not parented to the chest, which is destroyed when the last booster arrives.
		GameObject booster = Instantiate(prefabBigBooster, transform.position, prefabBigBooster.transform.rotation) as GameObject;
		Helper.SetGameEffectLayer(booster);
		LeanTween.move(booster, endPosition, FLY_TIME)
			.setDelay(delay)
			.setEase(LeanTweenType.easeInQuad)
			.setOnComplete(() => {
				Destroy(booster);
				ShowBonusEffect(endPosition, prefabBonusEffect);
			});
	}

	//------------------------------------
	void ShowBonusEffect(Vector3 position, GameObject prefabBonusEffect)
	{
		GameObject effect = Instantiate(prefabBonusEffect, position, prefabBonusEffect.transform.rotation) as GameObject;
		Helper.SetGameEffectLayer(effect);
		Destroy(effect, BONUS_EFFECT_TIME);
	}
}
