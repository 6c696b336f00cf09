/*
 * Draws a progress bar from a border, a bar sprite and a container whose x scale is the filled
 * fraction. ChangeProgress records the old and new progress and calls SyncChildren. SyncChildren
 * either sets the container's scale directly or retargets a TweenScale to animate it, and it sizes
 * the border and bar from width, height and margin. Update rechecks the bar's sprite every frame,
 * so a Variable bar changes colour as its fill moves.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
	public UISprite				barSprite;
	public Transform			borderSprite;
	public TweenScale			barTween;
	public Transform			scalableBarContainer;
	
	public float				height = 36.0f;
	public float				width = 180.0f;
	public float				margin = 4.0f;
	public float				progress = 0.5f;
	public BarType barType = BarType.Variable;
	private float				previousProgress = 0.5f;
	/// <summary>
	/// Starts at -1, so the first check sees a change against any fill that SyncChildren sets,
	/// which lies between 0.0001 and 1.
	/// </summary>
	private float				lastUpdatedProgress = -1.0f;
		
	struct InterpolationStage
	{
		public float level;
		public Color colour;
		public InterpolationStage(float _level, Color _colour) { level = _level; colour = _colour; }
	}
	
	/// <summary>
	/// Colour stops for ColourForLevel, sorted by level: dark red at 0, yellow at 0.4 and dark
	/// green at 1.
	/// </summary>
	static InterpolationStage[] colourStages = new InterpolationStage[] 
	{
		new InterpolationStage(0.0f, new Color( 0.5f, 0x00 / 255.0f, 0x00 / 255.0f, 1.0f )),
		new InterpolationStage(0.4f, new Color( ((float)0xff / 255.0f), ((float)0xff / 255.0f), 0x00 / 255.0f, 1.0f )),
		new InterpolationStage(1.0f, new Color( 0x00 / 255.0f, 0.5f, 0x00 / 255.0f, 1.0f )),
	};
	
	public void ChangeProgress( float _progress, bool animateChange )
	{
		previousProgress = progress;
		progress = _progress;
		SyncChildren( animateChange );
	}
	
	[ContextMenu("SyncChildren")]
	public void SyncChildren()
	{
		SyncChildren( false );
	}
	
	private void SyncChildren( bool animateChange )
	{
		if (scalableBarContainer != null)
		{
			// Both ends are clamped to the range 0.0001 to 1. Without animation, the start is set
			// equal to the target.
			float barProgressText = Mathf.Clamp( previousProgress, 0.0001f, 1.0f );
			float barProgress = Mathf.Clamp( progress, 0.0001f, 1.0f );
				
			if( animateChange == false )
			{
			    barProgressText = barProgress;
			}
			
			if( barTween != null )
			{
				bool reset = false;
				if( !Mathf.Approximately( barProgressText, barTween.from.x ) )
				{
				    barTween.from = new Vector3( barProgressText, barTween.from.y, barTween.from.z );
					reset = true;
				}
				if( !Mathf.Approximately( barProgress, barTween.to.x ) )
				{
				    barTween.to = new Vector3( barProgress, barTween.to.y, barTween.to.z );
					reset = true;
				}
								
				// The tween is reset only when from or to changed, and it is played forward only
				// for an animated change.
				if( reset )
				{
					if( animateChange )
					{
						barTween.Reset();
						barTween.Play( true );
					}
					else
					{
						barTween.Reset();
					}
				}
			}
			else if( !Mathf.Approximately( barProgress, scalableBarContainer.transform.localScale.x ) )
			{
				scalableBarContainer.transform.localScale = new Vector3( barProgress, scalableBarContainer.transform.localScale.y, scalableBarContainer.transform.localScale.z );
			}
			
			if ( !Mathf.Approximately(margin,scalableBarContainer.localPosition.x) )
			{
				scalableBarContainer.localPosition = new Vector3(margin,scalableBarContainer.localPosition.y,scalableBarContainer.localPosition.z);
			}
		}
		
		if( borderSprite != null  &&  (!Mathf.Approximately(width,borderSprite.localScale.x) || !Mathf.Approximately(height,borderSprite.localScale.y)) )
		{
			borderSprite.localScale = new Vector3( width, height, borderSprite.localScale.z );
		}
		
		if( barSprite != null )
		{
			// The bar is inset by margin on each side: the default 180x36 with a margin of 4 gives
			// 172x28.
			float desiredHeight = height - margin*2;
			float desiredWidth = width - margin*2;
			
			if( !Mathf.Approximately(desiredWidth,barSprite.transform.localScale.x) || !Mathf.Approximately(desiredHeight,barSprite.transform.localScale.y) )
			{
				barSprite.transform.localScale = new Vector3( desiredWidth, desiredHeight, barSprite.transform.localScale.z );
			}

			if(!BarSpriteName.Equals(barSprite.spriteName))
				barSprite.spriteName = BarSpriteName;
			
			UpdateBarSpriteIfNecessary();
		}
	}
	
	/// <summary>
	/// Fixed bar types map straight to a sprite. Variable, or any other value, picks a sprite from
	/// the fill currently shown, so it follows a running tween rather than the target.
	/// </summary>
	string BarSpriteName
	{
		get
		{
			switch(barType)
			{
				case BarType.Variable:
				default:
					return SpriteForBarType(BarTypeForLevel(BarProgressShowing));
				case BarType.Green:
					return "bar_green";
				case BarType.Grellow:
					return "bar_grellow";
				case BarType.Yellow:
					return "bar_yellow";
				case BarType.Orange:
					return "bar_orange";
				case BarType.Red:
					return "bar_red";
			}
		}
	}
		
	public enum BarType
	{
		Variable,
		Red,
		Orange,
		Yellow,
		Grellow,
		Green,
	}

	public static BarType BarTypeForLevel(float level)
	{
		// The thresholds are exclusive: 0.8 gives Grellow, 0.81 gives Green, and 0.2 or below
		// gives Red.
		if (level > 0.8f) return BarType.Green;
		if (level > 0.6f) return BarType.Grellow;
		if (level > 0.4f) return BarType.Yellow;
		if (level > 0.2f) return BarType.Orange;
		return BarType.Red;
	}

	public static string SpriteForBarType(BarType barType)
	{
		switch(barType)
		{
			case BarType.Variable:
			default:
				return "bar_white";
			case BarType.Red:
				return "bar_red";
			case BarType.Orange:
				return "bar_orange";
			case BarType.Yellow:
				return "bar_yellow";
			case BarType.Grellow:
				return "bar_grellow";
			case BarType.Green:
				return "bar_green";
		}
	}

	/// <summary>
	/// Interpolates between the two stops that bracket level, and returns the end colour below the
	/// first stop or above the last. For example, 0.2 lies halfway from 0 to 0.4, which gives
	/// (0.75, 0.5, 0, 1).
	/// </summary>
	public static Color ColourForLevel(float level)
	{
		if( colourStages.Length == 0 )
		{
			throw new System.Exception( "No colour stages defined" );
		}
		
		// To the left of the first stage
		if( level < colourStages[ 0 ].level )
		{
			return colourStages[ 0 ].colour;
		}
		
		int leftIndex = 0;
		int rightIndex = 1;
		for( leftIndex = 0, rightIndex = 1; rightIndex < colourStages.Length; ++rightIndex, ++leftIndex )
		{
			InterpolationStage left = colourStages[ leftIndex ];
			InterpolationStage right = colourStages[ rightIndex ];
			
			if( level >= left.level  &&  level <= right.level )
			{
				float percent = Mathf.InverseLerp( left.level, right.level,  level );
				return Color.Lerp( left.colour, right.colour, percent );
			}
		}
		
		// Right of the last stage
		return colourStages[ colourStages.Length - 1 ].colour;
	}
	
	private void Update()
	{
		UpdateBarSpriteIfNecessary();
	}
	
	private float BarProgressShowing
	{
		get
		{
			if( scalableBarContainer != null )
			{
				// Reads the container's live x scale, which a playing tween changes each frame.
				// With no container, the fill counts as 0, which picks Red for Variable.
				return scalableBarContainer.transform.localScale.x;
			}
			return 0.0f;
		}
	}
	
	private void UpdateBarSpriteIfNecessary()
	{
		// Nothing is done until the shown fill moves, so a bar that stays still skips the
		// sprite-name comparison.
		if( !Mathf.Approximately( lastUpdatedProgress, BarProgressShowing ) )
		{
			lastUpdatedProgress = BarProgressShowing;
			if( barSprite != null  &&  !barSprite.spriteName.Equals( BarSpriteName ) )
			{
				barSprite.spriteName = BarSpriteName;
			}
		}
	}
}
