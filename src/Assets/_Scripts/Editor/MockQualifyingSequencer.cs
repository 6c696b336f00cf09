/*
 * Drives a three-stage qualifying tuning run against the TuningSimulator on
 * QualifyingSimulatorObject, with no career behind it. Start hooks OnStageCompleted into the
 * simulator, and Reset prepares stage 0. Each completed stage stores its result, advances
 * currentStage and sets the simulator up for the next stage, passing the results array and the
 * latest percentage. After the third stage a Restart button appears in OnGUI, and pressing it
 * returns everything to stage 0.
 */
using UnityEngine;

public class MockQualifyingSequencer : MonoBehaviour 
{
    public GameObject   QualifyingSimulatorObject = null;
    public float        fakeSensitivity;

    bool promptAboutRestart = false;

    int kNumStages = 3;
    int currentStage = 0;
    /// <summary>
    /// One slot per stage, each -1 until that stage's callback fills it; a stageIndex outside 0..2
    /// throws in OnStageCompleted.
    /// </summary>
    int[]   stageResults = new int[] {-1, -1, -1};
    float   percentageScore = 0;
	
	// Use this for initialization
	void Start () 
    {
        Simulator.OnStageCompleted = OnStageCompleted;
        Reset();
	}

    void Reset()
    {
        promptAboutRestart = false;
        currentStage = 0;
        stageResults = new int[] {-1, -1, -1};
        percentageScore = 0;
        SetupForStage( currentStage );
    }

    void OnStageCompleted(int stageIndex, int stageResult, float percent)
    {
        stageResults[stageIndex] = stageResult;
        percentageScore = percent;
        currentStage++;

        if ( currentStage < kNumStages )
        {
            SetupForStage( currentStage );
        }
        else
        {
            promptAboutRestart = true;
        }
    }

    void OnGUI()
    {
		GUILayout.BeginArea(new Rect(0,0,Screen.width,Screen.height));
		
		GUILayout.BeginVertical();
		
		GUILayout.FlexibleSpace();

        if (promptAboutRestart )
        {
		    GUILayout.BeginHorizontal();
			
		    GUILayout.FlexibleSpace();

		    if ( GUILayout.Button("Restart?", GUILayout.Height(DebugUIHelper.ScaledValue(30)), GUILayout.Width(DebugUIHelper.ScaledValue(90))))
		    {	
			    Reset();
		    }

		    GUILayout.FlexibleSpace();
			
		    GUILayout.EndHorizontal();
        }
		
        GUILayout.FlexibleSpace();
		
		GUILayout.EndVertical();
		
		GUILayout.EndArea();
    }

    TuningSimulator Simulator
    {
        get
        {
            // Looks the component up again on every access, so a missing TuningSimulator fails
            // with a null reference in the caller.
            return QualifyingSimulatorObject.GetComponent<TuningSimulator>();
        }
    }

    void SetupForStage(int stageIndex)
    {
        Simulator.Reset(   0, 
                        stageIndex,
                        stageResults, 
                        (int)Time.realtimeSinceStartup, 
                        fakeSensitivity,
                        percentageScore);
    }
}
