/*
 * Stages a one-on-one duel between two heroes as a coroutine. DoPk fills the name, strength and HP
 * widgets, runs a screen transition and plays the intro animations. It then tweens both fighters
 * to their end points and alternates attacks until one HP slider reaches zero or the player
 * retreats. GenPkQue builds each batch of turns and Play drives each hero's Animator, while the
 * fallback button only raises a flag that the combat loop polls once per round. DoPk must set
 * m_hero1 before Play is called, because Play chooses the animator by comparing against it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ui_pk : MonoBehaviour
{
	public Text TextHeroName1_up;
	public Text TextHeroName2_up;
	public Text TextHeroName1_down;
	public Text TextHeroName2_down;
	public Text TextHeroWu1;
	public Text TextHeroWu2;
	public ui_headimg m_head1;
	public ui_headimg m_head2;
	public Slider SliderHP1;
	public Slider SliderHP2;
	public Button m_btn_fallback;
	public Animator HeroAnim1;
	public Animator HeroAnim2;
	private DataHero m_hero1;
	private DataHero m_playerhero;
	public RectTransform hero1_path_start;
	public RectTransform hero1_path_end;
	public RectTransform hero2_path_start;
	public RectTransform hero2_path_end;
	/// <summary>
	/// Set by the listener added in Awake, and cleared by DoPk before each duel and after each
	/// failed retreat.
	/// </summary>
	private bool m_btn_fallback_clicked;
	private void Awake()
	{
		this.m_btn_fallback.onClick.AddListener(delegate
		{
			this.m_btn_fallback_clicked = true;
		});
	}
	private void Start()
	{
	}
	public void Close()
	{
		this.HeroAnim1.StopPlayback();
		this.HeroAnim2.StopPlayback();
		base.gameObject.SetActive(false);
	}
	/// <summary>
	/// Plays "pk_hero_&lt;state&gt;" from time zero on layer 0 of HeroAnim1 when hero is the same
	/// object as m_hero1, otherwise on HeroAnim2. Callers use the return value as a clip length for
	/// their waits, and it is always 1 second.
	/// </summary>
	private float Play(DataHero hero, string state)
	{
		string stateName = string.Format("pk_hero_{0}", state);
		Animator animator = null;
		if (hero == this.m_hero1)
		{
			animator = this.HeroAnim1;
		}
		else
		{
			animator = this.HeroAnim2;
		}
		animator.Play(stateName, 0, 0f);
		return 1f;
	}
	/// <summary>
	/// Returns a ten-turn order weighted by the cube of each hero's WU_PK. For example, 80 against
	/// 60 gives 512000 and 216000, a share of 0.70, so hero1 gets 7 turns and hero2's 3 turns are
	/// slotted in at random positions. The int cast truncates, so any remainder goes to hero2.
	/// </summary>
	private List<DataHero> GenPkQue(DataHero hero1, DataHero hero2)
	{
		List<DataHero> list = new List<DataHero>();
		int num = (int)Mathf.Pow((float)hero1.WU_PK, 3f);
		int num2 = (int)Mathf.Pow((float)hero2.WU_PK, 3f);
		float num3 = (float)num / (float)(num + num2);
		int num4 = (int)(10f * num3);
		int num5 = 10 - num4;
		for (int i = 0; i < num4; i++)
		{
			list.Add(hero1);
		}
		for (int j = 0; j < num5; j++)
		{
			int index = UnityEngine.Random.Range(0, list.Count);
			// Range's upper bound is exclusive, so hero2 is always inserted before an existing
			// entry; on an empty list Range(0, 0) returns 0.
			list.Insert(index, hero2);
		}
		// A sword holder gets one extra turn at the front, making 11 entries. hero1 is checked
		// first, so if both hold a sword only hero1 gets the bonus.
		if (hero1.HasItem(ITEM.SW_QIXINGBAODAO) || hero1.HasItem(ITEM.SW_YITIANJIAN) || hero1.HasItem(ITEM.SW_QINGGANGJIAN))
		{
			list.Insert(0, hero1);
		}
		else if (hero2.HasItem(ITEM.SW_QIXINGBAODAO) || hero2.HasItem(ITEM.SW_YITIANJIAN) || hero2.HasItem(ITEM.SW_QINGGANGJIAN))
		{
			list.Insert(0, hero2);
		}
		return list;
	}
	/// <summary>
	/// Retreat is offered only to a hero holding one of these five items.
	/// </summary>
	private bool CanFallback(DataHero hero)
	{
		return hero.HasItem(ITEM.HS_CHITUMA) || hero.HasItem(ITEM.HS_DAWANMA) || hero.HasItem(ITEM.HS_DILU) || hero.HasItem(ITEM.HS_JUEYING) || hero.HasItem(ITEM.HS_ZHUAHUANGFEIDIAN);
	}
	public IEnumerator DoPk(DataHero hero1, DataHero hero2)
	{
		this.TextHeroName1_up.text = hero1.m_name_t;
		this.TextHeroName2_up.text = hero2.m_name_t;
		this.TextHeroName1_down.text = hero1.m_name_t;
		this.TextHeroName2_down.text = hero2.m_name_t;
		this.TextHeroWu1.text = "武力:" + hero1.WU_UI;
		this.TextHeroWu2.text = "武力:" + hero2.WU_UI;
		this.SliderHP1.value = (float)hero1.m_tili;
		this.SliderHP2.value = (float)hero2.m_tili;
		this.m_hero1 = hero1;
		// m_playerhero is the single player-side hero. It stays null when both sides or neither
		// side belong to a player, which keeps the retreat button hidden.
		this.m_playerhero = null;
		bool pvp = false;
		if (hero1.m_datagroup.m_isplayer && hero2.m_datagroup.m_isplayer)
		{
			pvp = true;
		}
		else if (hero1.m_datagroup.m_isplayer)
		{
			this.m_playerhero = hero1;
		}
		else if (hero2.m_datagroup.m_isplayer)
		{
			this.m_playerhero = hero2;
		}
		else
		{
			this.m_playerhero = null;
		}
		this.HeroAnim1.transform.position = this.hero1_path_start.position;
		this.HeroAnim2.transform.position = this.hero2_path_start.position;
		this.m_btn_fallback_clicked = false;
		bool effectend = false;
		// On parse 2 the panel is shown and the retreat button is set up empty and disabled; any
		// other value marks the transition finished and releases the wait below.
		Misc.ZTransEffect(delegate(int parse)
		{
			if (parse == 2)
			{
				base.gameObject.SetActive(true);
				if (this.m_playerhero != null && this.CanFallback(this.m_playerhero))
				{
					this.m_btn_fallback.gameObject.SetActive(true);
					this.m_btn_fallback.image.fillAmount = 0f;
					this.m_btn_fallback.interactable = false;
				}
				else
				{
					this.m_btn_fallback.gameObject.SetActive(false);
					this.m_btn_fallback.image.fillAmount = 0f;
				}
			}
			else
			{
				effectend = true;
			}
		});
		while (!effectend)
		{
			yield return 1;
		}
		ui_gametip.ShowATip(TIP_SCENE.PK);
		SoundManager.instance.SetBGMVolume(0.5f, 1f);
		this.Play(hero1, "idle");
		this.Play(hero2, "idle");
		this.Play(hero1, "talk");
		yield return new WaitForSeconds(2f);
		SoundManager.instance.PlayPKEF(PK_EFFECT.TALK);
		this.Play(hero2, "talk");
		yield return new WaitForSeconds(2f);
		SoundManager.instance.PlayPKEF(PK_EFFECT.TALK);
		iTween.MoveTo(this.HeroAnim1.gameObject, iTween.Hash(new object[]
		{
			"position", this.hero1_path_end.position,
			"islocal", false,
			"speed", 30,
			"easetype", iTween.EaseType.linear
		}));
		iTween.MoveTo(this.HeroAnim2.gameObject, iTween.Hash(new object[]
		{
			"position", this.hero2_path_end.position,
			"islocal", false,
			"speed", 30,
			"easetype", iTween.EaseType.linear
		}));
		this.Play(hero1, "run");
		yield return new WaitForSeconds(0.3f);
		this.Play(hero2, "run");
		// Polls each frame until iTween has no tweens left on either fighter, switching each one
		// to idle as soon as its own move ends.
		while (true)
		{
			if (iTween.Count(this.HeroAnim1.gameObject) == 0)
			{
				this.Play(hero1, "idle");
			}
			if (iTween.Count(this.HeroAnim2.gameObject) == 0)
			{
				this.Play(hero2, "idle");
			}
			if (iTween.Count(this.HeroAnim1.gameObject) == 0 && iTween.Count(this.HeroAnim2.gameObject) == 0)
			{
				break;
			}
			yield return 1;
		}
		DataHero hero_at = null;
		DataHero hero_df = null;
		Slider hp_df = null;
		List<DataHero> pk_que = new List<DataHero>();
		// Besides an empty slider, the loop also ends on a successful retreat or a killing blow.
		while (this.SliderHP1.value != 0f && this.SliderHP2.value != 0f)
		{
			if (!pvp)
			{
				if (this.m_btn_fallback.image.fillAmount < 1f)
				{
					// The fill grows by 8 per second, so it charges from empty in about 0.125 s
					// and only then becomes clickable.
					this.m_btn_fallback.image.fillAmount = Mathf.Clamp(Time.deltaTime * 8f + this.m_btn_fallback.image.fillAmount, 0f, 1f);
				}
				else
				{
					this.m_btn_fallback.interactable = true;
				}
			}
			if (this.m_btn_fallback_clicked && this.m_playerhero != null)
			{
				// Succeeds when a roll of 0 to 100 is below WU_base, so a WU_base of 60 succeeds
				// 60 times in 101.
				if (UnityEngine.Random.Range(0, 101) < this.m_playerhero.WU_base)
				{
					this.m_btn_fallback.interactable = false;
					l2_battle_logic.Instance.m_uisysinfo.ShowSysInfo(string.Format("{0}敗陣...", this.m_playerhero.ToColorStr(false)), 2);
					yield return new WaitForSeconds(2f);
					// The retreating hero loses 100 yongming, and the duel ends without any death
					// animation.
					l2_helper.AddYongming(this.m_playerhero, -100);
					break;
				}
				l2_battle_logic.Instance.m_uisysinfo.ShowSysInfo(string.Format("{0}撤退失敗", this.m_playerhero.ToColorStr(false)), 2);
				yield return new WaitForSeconds(2f);
				this.m_btn_fallback_clicked = false;
				this.m_btn_fallback.image.fillAmount = 0f;
				this.m_btn_fallback.interactable = false;
			}
			// A new batch is generated only once the previous one is used up.
			if (pk_que.Count == 0)
			{
				pk_que = this.GenPkQue(hero1, hero2);
			}
			if (pk_que[0].m_id == hero1.m_id)
			{
				hero_at = hero1;
				hero_df = hero2;
				hp_df = this.SliderHP2;
			}
			else
			{
				hero_at = hero2;
				hero_df = hero1;
				hp_df = this.SliderHP1;
			}
			pk_que.RemoveAt(0);
			// Integer Range excludes the top, so attack_id is 1, 2 or 3.
			int attack_id = UnityEngine.Random.Range(1, 4);
			if ((hero_at.HasItem(ITEM.SW_YITIANJIAN) || hero_at.HasItem(ITEM.SW_QINGGANGJIAN)) && UnityEngine.Random.Range(0f, 1f) < 0.2f)
			{
				// A sword raises the move one step 20% of the time; the clamp keeps a 3 at 3.
				attack_id = Mathf.Clamp(attack_id + 1, 1, 3);
			}
			// Damage is WU_PK times 0.1 times the move, so WU_PK 80 with move 3 gives 24.
			float at = hero_at.WU_PK * 0.1f * attack_id;
			// Defence succeeds with a probability of the defender's WU_PK squared over the sum of
			// both squares; 60 against 80 gives 3600/10000, or 36%.
			bool df_suc = UnityEngine.Random.Range(0f, Mathf.Pow((float)hero1.WU_PK, 2f) + Mathf.Pow((float)hero2.WU_PK, 2f)) < Mathf.Pow((float)hero_df.WU_PK, 2f);
			float cliplen_at = 0f;
			float cliplen_df = 0f;
			cliplen_at = this.Play(hero_at, "attack" + attack_id.ToString());
			if (attack_id == 1)
			{
				SoundManager.instance.PlayPKEF(PK_EFFECT.ATTACK1);
			}
			else if (attack_id == 2)
			{
				SoundManager.instance.PlayPKEF(PK_EFFECT.ATTACK2);
			}
			else if (attack_id == 3)
			{
				SoundManager.instance.PlayPKEF(PK_EFFECT.ATTACK3);
			}
			yield return new WaitForSeconds(0.3f);
			if (df_suc)
			{
				at *= 0.5f;
				cliplen_df = this.Play(hero_df, "ud" + attack_id.ToString());
			}
			else
			{
				cliplen_df = this.Play(hero_df, "uu");
			}
			if (at > 0f)
			{
				// The clamp stops tili from going below zero, and the int cast truncates, so a hit
				// below 1 deals no damage.
				int tili_decrease = (int)Mathf.Clamp(at, 0f, (float)hero_df.m_tili);
				Debug.Log(hero_at.m_name_t + "->" + hero_df.m_name_t + "[" + tili_decrease.ToString() + "]");
				hero_df.m_tili -= tili_decrease;
				if (hero_df.m_tili <= 0)
				{
					hp_df.value = 0f;
					this.Play(hero_df, "dead");
					break;
				}
				if (df_suc)
				{
					cliplen_df = this.Play(hero_df, "ud" + attack_id.ToString());
				}
				else
				{
					cliplen_df = this.Play(hero_df, "uu");
				}
				// Drains the defender's slider by 3 per frame until it falls to the new tili,
				// which animates the HP loss.
				while ((float)hero_df.m_tili < hp_df.value)
				{
					hp_df.value -= Mathf.Clamp(3f, 0f, hp_df.value);
					yield return 1;
				}
			}
			// Waits for the longer of the two clip lengths, which Play always reports as 1 second.
			yield return new WaitForSeconds(Mathf.Max(cliplen_at, cliplen_df));
		}
		this.m_btn_fallback.interactable = false;
		yield return new WaitForSeconds(5f);
		effectend = false;
		// The second transition closes the panel on parse 2, and the BGM volume set to 0.5 before
		// the fight is put back to 1 only after the transition finishes.
		Misc.ZTransEffect(delegate(int parse)
		{
			if (parse == 2)
			{
				this.Close();
			}
			else
			{
				effectend = true;
			}
		});
		while (!effectend)
		{
			yield return 1;
		}
		SoundManager.instance.SetBGMVolume(1f, 1f);
	}
}
