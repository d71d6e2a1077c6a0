/*
 * Builds a centered row of target panels on a df panel, one for each goal of the board's kind.
 * Each panel has a count label and a 3D avatar object placed in world space over the panel's
 * anchor point. ShowTargets(BoardData) takes starting counts from the board parameters and passes
 * them to the three-argument ShowTargets. That overload centers the row, appends panels left to
 * right after the moves panel, and spawns the avatars. m_points and m_avatars are parallel lists,
 * and Update moves each avatar back onto its point while following is on. ShowTargets only adds
 * items, so ClearTargets is the method that removes the previous row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DFPanelTargets : MonoBehaviour
{
	/// <summary>
	/// Width assumed for one target when centering the row. Placement itself advances by each
	/// panel's real Width.
	/// </summary>
	private const float TARGET_PREFAB_WIDTH = 120;
	private const string TargetLabel = "Label";
	private const string TargetPoint = "PanelPoint";
	private const string PanelMovesTarget = "PanelMovesTarget";
	private const string LabelAttemptsTarget = "LabelAttemptsTarget";

	public GameObject targetPrefab;
	public GameObject avatarPlatePrefab;
	public GameObject avatarMonsterPrefab;
	public GameObject avatarDwellerPrefab;
	public GameObject avatarFigurePrefab;
	public GameObject avatarDiggerBwPrefab;
	public GameObject avatarDiggerColoredPrefab;
	public GameObject avatarJellyfishBwPrefab;
	public GameObject avatarJellyfishColoredPrefab;
	public GameObject avatarMonster1BwPrefab;
	public GameObject avatarMonster1ColoredPrefab;

	private dfPanel m_panel;
	private dfPanel m_panelMoves;
    private dfPanel m_panelMovesTarget;
    private dfLabel m_labelAttemptsTarget;
	/// <summary>
	/// Parallel lists: m_avatars[a] sits over m_points[a]. MakeAvatar adds to both, and
	/// ClearTargets clears both.
	/// </summary>
	private IList<GameObject> m_avatars;
	private IList<dfControl> m_points;
	private bool m_isAvatarsFollowPanel;
	/// <summary>
	/// Scale of the most recently created avatar. The show effect tweens every avatar back to this
	/// one scale.
	/// </summary>
	private Vector3 m_avatarInitScale;

	// Use this for initialization
	void Start ()
	{
		m_panel = GetComponent<dfPanel>();
        m_panelMovesTarget = m_panel.Find<dfPanel>( PanelMovesTarget );
        m_labelAttemptsTarget = m_panel.Find<dfLabel>( LabelAttemptsTarget );
		m_avatars = new List<GameObject>();
		m_points = new List<dfControl>();
	}

	void Update ()
	{
		// The equal-count check keeps the index a valid in both lists.
		if( m_isAvatarsFollowPanel && m_avatars.Count == m_points.Count )
		{
			for(int a = 0; a < m_points.Count; a++)
			{
				PlaceAvatar( m_points[a], m_avatars[a] );
			}
		}
	}

	public void HideAvatars()
	{
		foreach(GameObject ga in m_avatars)
		{
			Helper.EnableRenderer( ga, false );
		}
	}

	public void ShowAvatars()
	{
		foreach(GameObject ga in m_avatars)
		{
			Helper.EnableRenderer( ga, true );
			Helper.SetGameEffectLayer( ga );
		}
	}

	public void EffectShowAvatars()
	{
		foreach(var avatar in m_avatars)
		{
			// Cancels running tweens and starts from zero scale. Each avatar grows linearly to its
			// saved scale in 0.1 s, then a punch ease plays for 0.7 s.
			LeanTween.cancel( avatar );
			avatar.transform.localScale = Vector3.zero;
			float time1 = 0.1f;
			float time2 = 0.7f;
			LeanTween.scale(avatar, m_avatarInitScale, time1).setEase(LeanTweenType.linear)
				.setOnComplete(complete => LeanTween.scale(avatar, m_avatarInitScale, time2).setEase(LeanTweenType.punch) );
		}
		
	}

	public void EffectHideAvatars()
	{
		foreach(GameObject ga in m_avatars)
		{
			LeanTween.cancel( ga );
			// Shrinks each avatar to zero over 0.2 s. The objects stay alive until ClearTargets
			// destroys them.
			LeanTween.scale( ga, Vector3.zero, 0.2f );
		}
	}

	public void ClearTargets()
	{
		m_points.Clear();

		{
			foreach(GameObject ga in m_avatars )
			{
				LeanTween.cancel( ga );
				Destroy( ga );
			}
			m_avatars.Clear();
		}
		
		m_panel.SuspendLayout();
		// Walks the children backwards so removing one does not shift the indices still to visit.
		// Only panels tagged "t" by MakeTargetPanel are removed.
		for(int i=m_panel.Controls.Count-1; i>=0; i--)
		{
			dfControl c = m_panel.Controls[i];
			if( c.Tag == "t" )
			{
				m_panel.RemoveControl( c );
				Destroy( c.gameObject );
			}
		}
		m_panel.ResumeLayout();
		m_panel.Invalidate();
		m_panel.ResetLayout();
	}

	GameObject GetMonsterAvatarPrefab( BoardData bd )
	{
		GameObject avatarPrefab = null;
		// Only the first entry of the monster queue decides the avatar. Types without a case, and
		// case fields left unassigned, fall back to avatarMonsterPrefab.
		var mp = bd.parameters.monsterQueue[0];
		switch(mp.type)
		{
		case ArtefactType.Digger:
			avatarPrefab = avatarDiggerBwPrefab;
			break;
		case ArtefactType.ColorDigger:
			avatarPrefab = avatarDiggerColoredPrefab;
			break;
		case ArtefactType.Turtle:
			avatarPrefab = avatarJellyfishBwPrefab;
			break;
		case ArtefactType.ColorFrog:
			avatarPrefab = avatarJellyfishColoredPrefab;
			break;
		case ArtefactType.Monster1:
			avatarPrefab = avatarMonster1BwPrefab;
			break;
		case ArtefactType.ColorMonster1:
			avatarPrefab = avatarMonster1ColoredPrefab;
			break;
		}

		if( null == avatarPrefab )
		{
			avatarPrefab = avatarMonsterPrefab;
		}

		return avatarPrefab;
	}

	void Animate( GameObject prefab, GameObject avatar )
	{
		// Only the digger prefabs get an animator trigger, and only when an Animator is present.
		if( prefab == avatarDiggerBwPrefab || prefab == avatarDiggerColoredPrefab )
		{
			var anim = avatar.GetComponent<Animator>();
			if( null != anim )
				anim.SetTrigger( AnimatorId.instance.left );
		}
		else if( prefab == avatarJellyfishBwPrefab || prefab == avatarJellyfishColoredPrefab)
		{
		}
		else if( prefab == avatarMonster1BwPrefab || prefab == avatarMonster1ColoredPrefab)
		{
		}
	}

	public void ShowTargets( BoardData bd, ScoreValues values, bool isRemainder )
	{
		string moves = string.Format( "{0}", values.playerTotalMoves );
		m_labelAttemptsTarget.Text = moves;
		// Target panels start right after the moves panel, which sits at the left of the row.
		float startX = m_panelMovesTarget.Width;

		switch( bd.kind )
		{
		case GameKind.Terminator:
			{
				CenterPanelTargets(1);

				// With isRemainder the label shows caught out of total, otherwise only the number
				// to catch. For example, total 5 with 2 left to catch gives "3/5", or "2". The
				// label turns green once nothing is left to catch.
				string text = isRemainder ? ((values.totalMonsters-values.totalMonstersToCatch) + "/" +values.totalMonsters)
					: "" +values.totalMonstersToCatch;
				bool isGreen = isRemainder && values.totalMonstersToCatch == 0;
				dfPanel targetPoint = MakeTargetPanel( ref startX, text, isGreen );



				GameObject prefab = GetMonsterAvatarPrefab( bd );

				GameObject avatar = MakeAvatar( targetPoint, prefab, true );

				Animate( prefab, avatar );
			}
			break;
		case GameKind.Survival:
			{
				// Counts only the targets above zero, plus one for the common target, so that
				// centering matches the panels actually made.
				int total = values.playerCommonTarget > 0 ? 1 : 0;
				for(int a=0; a<values.playerTargets.Length; a++ )
				{
					int target = values.playerTargets[a];
					if(target > 0) total++;
				}
				CenterPanelTargets(total);

				// Walks the players in reverse, so the highest-indexed player's panel comes first
				// at the left. A null score array is read as zero for every player.
				for(int a=values.playerTargets.Length-1; a>=0; a-- )
				{
					
					int target = values.playerTargets[a];
					int score = 0;
					if( values.playerScore != null )
						score = values.playerScore[a];
					if(target > 0)
					{
						string text = isRemainder ? (score + "/" + target)
							: "" +target;

						bool isGreen = isRemainder && score == target;

						dfPanel targetPoint = MakeTargetPanel( ref startX, text, isGreen );

						GameObject avatar = MakeAvatar( targetPoint, avatarDwellerPrefab, true );

						BallMaterial material = new BallMaterial( BallMaterial.MaterialsEnum.Dweller );
						// Paints the dweller avatar with the player index a, so each panel shows
						// that player's look. The temporary material is cleaned up right after.
						BallView.PaintDweller2( material, a, avatar );
						material.CleanUp();
					}
				}

				if( values.playerCommonTarget > 0 )
				{
					string text = isRemainder ? (values.playerCommonScore + "/" + values.playerCommonTarget)
						: "" +values.playerCommonTarget;

					bool isGreen = isRemainder && values.playerCommonScore == values.playerCommonTarget;

					dfPanel targetPoint = MakeTargetPanel( ref startX, text, isGreen );

					GameObject avatar = MakeAvatar( targetPoint, avatarDwellerPrefab, true );
				}
			}
			break;
		case GameKind.Plates:
			{
				CenterPanelTargets(1);

				// With isRemainder the label shows picked out of total, otherwise the remaining
				// count. For example, 4 of 10 plates gives "4/10", or "6".
				string text = isRemainder ? (values.pickedPlates + "/" + values.totalPlates)
					: "" + (values.totalPlates-values.pickedPlates);

				bool isGreen = isRemainder && values.pickedPlates == values.totalPlates;

				dfPanel targetPoint = MakeTargetPanel( ref startX, text, isGreen );

				GameObject avatar = MakeAvatar( targetPoint, avatarPlatePrefab, false );
			}
			break;
		case GameKind.Figures:
			{
				CenterPanelTargets(1);

				string text = isRemainder ? (values.pickedFigures + "/" + values.totalFigures)
					: "" + (values.totalFigures-values.pickedFigures);

				bool isGreen = isRemainder && values.pickedFigures == values.totalFigures;

				dfPanel targetPoint = MakeTargetPanel( ref startX, text, isGreen );

				// When no figure prefab is assigned, the panel is shown without an avatar, and
				// neither list grows.
				if(null != avatarFigurePrefab)
				{
					GameObject avatar = MakeAvatar( targetPoint, avatarFigurePrefab, true );
				}
			}
			break;
		}
	}


	public void ShowTargets( BoardData bd )
	{
		// Builds fresh values with nothing picked or scored, and fills only the fields the board's
		// kind uses. It then draws the targets in the remaining-count form.
		ScoreValues values = new ScoreValues();
		values.playerTotalMoves = bd.parameters.playerMoves;

		switch( bd.kind )
		{
		case GameKind.Terminator:
			values.totalMonstersToCatch = bd.parameters.monsterQueue.GetTotalMonstersCount();
			break;
		case GameKind.Survival:
			values.playerCommonTarget = bd.parameters.playerCommonTarget;
			values.playerTargets = bd.parameters.playerTargets;
			break;
		case GameKind.Plates:
			values.totalPlates = bd.parameters.plates;
			break;
		case GameKind.Figures:
			values.totalFigures = bd.parameters.figures;
			break;
		}

		ShowTargets( bd, values, false );
	}


	private void CenterPanelTargets( int targetCount )
	{
		// For example, a parent 800 wide, a moves panel 100 wide and 2 targets give width 340, so
		// x = (800 - 340) * 0.5 = 230. The int cast drops any fraction.
		float width = m_panelMovesTarget.Width + targetCount * TARGET_PREFAB_WIDTH;
		Vector3 pos = m_panel.RelativePosition;
		pos.x = (int)(( m_panel.Parent.Width-width )*0.5f);
		m_panel.RelativePosition = pos;
	}

	/// <summary>
	/// Makes the target panel.
	/// </summary>
	/// <returns>Point for Avatar.</returns>
	private dfPanel MakeTargetPanel( ref float startX, string text, bool isGreen )
	{
		
		// Adds the panel at startX and moves startX past it, so the next panel sits right after.
		// The "t" tag lets ClearTargets find it. Multiplying by 0.7 also scales alpha, giving (0,
		// 0.7, 0, 0.7).
		dfPanel panel = m_panel.AddPrefab(targetPrefab) as dfPanel;
		panel.RelativePosition = new Vector2( startX, 0 );
		startX += panel.Width;
		panel.Tag = "t";

		dfLabel label = panel.Find<dfLabel>( TargetLabel );
		label.Text = text;
		if(isGreen)
			label.Color = Color.green * 0.7f;

		return panel.Find<dfPanel>( TargetPoint );
	}

	/// <summary>
	/// Makes the avatar.
	/// </summary>
	/// <returns>The avatar.</returns>
	/// <param name="point">Point.</param>
	/// <param name="prefab">Prefab.</param>
	private GameObject MakeAvatar( dfControl point, GameObject prefab, bool isShake )
	{
		// Places the new avatar immediately and records its point so Update can keep it there.
		// Each call overwrites m_avatarInitScale with this avatar's scale.
		GameObject avatar = Instantiate( prefab ) as GameObject;
		PlaceAvatar( point, avatar );

		Helper.SetGameEffectLayer( avatar );

		if( isShake )
		{
		}

		m_points.Add( point );
		m_avatars.Add( avatar );

		m_avatarInitScale = avatar.transform.localScale;

		return avatar;
	}

	private void PlaceAvatar( dfControl point, GameObject avatar )
	{
		// Converts the GUI anchor to viewport coordinates through the GUI camera, then back into
		// world space through the main camera. The depth is set to -camera.z, so a camera at z =
		// -10 puts the avatar on the z = 0 plane.
		Vector3 pointOnScreen = point.GUIManager.RenderCamera.WorldToViewportPoint(point.transform.position);
		pointOnScreen.z = - Camera.main.transform.position.z;
		Vector3 pointInWorld = Camera.main.ViewportToWorldPoint(pointOnScreen);

		avatar.transform.position = pointInWorld;
	}


	/// <summary>
	/// Write-only switch that Update reads to decide whether avatars track their points.
	/// </summary>
	public bool isAvatarsFollowPanel
	{
		set
		{
			m_isAvatarsFollowPanel = value;
		}
	}
}
