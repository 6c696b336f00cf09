/*
 * Displays a level number and a progress bar. AddLevelProgress adds experience through
 * LevelMechanics and then calls SyncChildren, which rewrites the label and scales the bar, either
 * directly or through barTween. When the level rises, the label pops and the fireworks appear once
 * the bar tween's duration has passed.
 */
using System;
using System.Linq;
using UnityEngine;

public class LevelBar : MonoBehaviour
{
	public int						currentLevel;
	public int						levelProgress;
		
	public UILabel					label;
	public Transform				scalableBarContainer;
	public TweenScale				barTween;
	/// <summary>
	/// Set only by AddLevelProgress when the level increased; forces the bar to full and lets
	/// BoomLabelAfterTween show fireworks.
	/// </summary>
	private bool					clampProgressToFull = false; 
	public GameObject				FXFireWorks = null; 

	/// <summary>
	/// Holds the last displayed one-based level; -1 makes the first sync always refresh the label.
	/// </summary>
	private int						previousLevel = -1;
	/// <summary>
	/// Bar fraction from the last sync, used as the animation start.
	/// </summary>
	private float					previousProgress;	
		
	public void AddLevelProgress( int progress )
	{
		// This local shadows the field, so the comparison uses the level before adding experience.
		int previousLevel = currentLevel;
		LevelMechanics.AddExperience( currentLevel, levelProgress, progress, out currentLevel, out levelProgress );
		
		if( previousLevel < currentLevel )
		{
			clampProgressToFull = true;
		}
		else
		{
			clampProgressToFull = false;
		}
		
		SyncChildren( true );
	}
	
	public void SyncChildren()
	{
		// A plain resync drops any pending level-up state and hides the fireworks.
		clampProgressToFull = false; 
		
		if( FXFireWorks != null )
		{
			FXFireWorks.SetActive(false); 	
		} 
		
		SyncChildren( false );
	}
	
	void StopWidgetBoom( UIWidget widget )
	{
		if( widget != null )
		{
			TweenScale tween = widget.gameObject.GetComponent<TweenScale>();
			if( tween != null )
			{
				tween.Reset();
				tween.enabled = false;
			}
		}
	}
	
	void BoomWidget( UIWidget widget )
	{
		if( widget != null )
		{
			widget.enabled = true;
			
			TweenScale tween = widget.gameObject.GetComponent<TweenScale>();
			if( tween != null )
			{
				tween.enabled = true;
				tween.Reset();
				tween.Play( true );
			}
		}
	}
	
	void BoomLabelAfterTween()
	{
		BoomWidget( label );
		
		if( clampProgressToFull == true && FXFireWorks != null )
		{
			FXFireWorks.SetActive(true); 
		}
	}
	
	public void SyncChildren( bool animateChange )
	{
		if( label != null )
		{
			// currentLevel is zero-based; for example, 4 displays as "05" through the D2 format.
			int levelNumber = currentLevel + 1;
			label.text = StringDB.Get( "LEVEL_BAR" ).Replace("%LEVEL_NUMBER%", levelNumber.ToString( "D2" ));
			
			if( previousLevel != levelNumber )
			{
				previousLevel = levelNumber;
				
				if( animateChange == true  &&  barTween != null )
				{
					Invoke( "BoomLabelAfterTween", barTween.duration );
				}
				else
				{
					StopWidgetBoom( label );
				}
			}					
		}
		
		if (scalableBarContainer != null)
		{
			// The lower bound keeps the bar scale above zero.
			float barProgressText = Mathf.Clamp( previousProgress, 0.0001f, 1.0f );
			float barProgress = Mathf.Clamp( LevelMechanics.ProportionOfNextLevel( currentLevel, levelProgress ), 0.0001f, 1.0f );
				
			if( clampProgressToFull == true )
			{
				barProgress = 1.0f; 
			}
			
			if( animateChange == false )
			{
			    barProgressText = barProgress;
			}
			
			if( barTween != null )
			{
				bool reset = false;
				// The tween is reset only when an endpoint actually changed, so repeated syncs
				// with the same values leave a running animation alone.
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
			
			previousProgress = barProgress;
		}
	}
}
