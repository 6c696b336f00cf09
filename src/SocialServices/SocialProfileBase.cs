using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public abstract class SocialProfileBase : MonoBehaviour
{
	#region Class methods
	protected SocialProfileBase(): base() {}
	protected virtual void Start() 
	{
		m_authenticationStage = AuthenticationStage_e.AS_NOT_YET_ATTEMPTED;
		StartCoroutine(Login());
		StartCoroutine(ProcessPending());
	}
	protected void SettEnumTypes(System.Type achievementEnumType, System.Type leaderboardEnumType)
	{
		m_achievementDerrivedClassEnumType = achievementEnumType;
		m_leaderboardDerrivedClassEnumType = leaderboardEnumType;
	}
	#endregion
	
	#region Platform Services Login
	IEnumerator Login()
	{
		while(m_authenticationStage == AuthenticationStage_e.AS_NOT_YET_ATTEMPTED 
			|| m_authenticationStage == AuthenticationStage_e.AS_PENDING
			|| m_authenticationStage == AuthenticationStage_e.AS_FAIL)
		{
			switch(m_authenticationStage)
			{
				case AuthenticationStage_e.AS_NOT_YET_ATTEMPTED:
				case AuthenticationStage_e.AS_FAIL:
				{
					Authenticate();
					break;
				}
				case AuthenticationStage_e.AS_PENDING:
				{
					break;
				}
			}
			yield return new WaitForSeconds(25f);
		}
	}
	
	private void Authenticate()
	{
		m_authenticationStage = AuthenticationStage_e.AS_PENDING;
		
		GPGManager.authenticationSucceededEvent += AuthenticationSucceeded;
		GPGManager.authenticationFailedEvent += AuthenticationFailed;
		
		GPGManager.unlockAchievementFailedEvent += UpdateAchievementFailed;
		GPGManager.unlockAchievementSucceededEvent += UpdateAchievementSucceeded;
		
		GPGManager.submitScoreFailedEvent += SubmitLeaderboardScoreFailed;
		GPGManager.submitScoreSucceededEvent += SubmitLeaderboardScoreSucceeded;
		
		PlayGameServices.authenticate();
	}
	#endregion
	
	#region Achievements
	void InitAchievments()
	{
		TextAsset textAsset = null;
		#if UNITY_ANDROID && !UNITY_EDITOR && !UNITY_FACEBOOK_BUILD
		textAsset = m_androidAchivementConfig;
		#endif
		
		if(textAsset != null && m_achievementDerrivedClassEnumType != null && !m_bLoadedAchievements)
		{
			int iAchCount = 0;
			string[] lines = textAsset.text.Split('\n');
			char[] charsToTrim = {'"'};
			foreach(string s in lines)
			{
				int pos = s.IndexOf('=');
				if(pos >= 0)
				{
					string varName = s.Substring(0,pos).Trim();
					string restOfLine = s.Substring(pos+1);
					string[] parts = restOfLine.Split(';');
					
					AchievementData_c ach = new AchievementData_c();
					ach.m_achievementExternalId = parts[0].Trim().Trim(charsToTrim);
					
					ach.m_achievementInternalId = (int)System.Enum.Parse(m_achievementDerrivedClassEnumType, varName);
					m_achievementData.Add(ach.m_achievementInternalId, ach);
					++iAchCount;
				}
			}
			
			Log(string.Format("{0} achievements loaded from {1}", iAchCount, textAsset.name));
			
			List<GPGAchievementMetadata> completions = PlayGameServices.getAllAchievementMetadata();

			if(completions.Count > 0)
			{
				foreach(GPGAchievementMetadata achMD in completions)
				{
					foreach(KeyValuePair<int, AchievementData_c> kvp in m_achievementData)
					{
						if(kvp.Value.m_achievementExternalId == achMD.achievementId)
						{
							Log(string.Format("{0} progress authenticated.", kvp.Value.m_achievementExternalId));
							kvp.Value.m_completionPercentage = (float)achMD.progress;
							DebugOut.Log("Achevement state: " + achMD.state);
							kvp.Value.m_completionAuthenticated = achMD.state == 0;
							break;
						}
					}
				}
			}
						
			GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);			
			
			m_bLoadedAchievements = true;
		}
	}
	#endregion
	
	#region Leaderboards
	protected void InitLeaderboards()
	{
		TextAsset textAsset = null;
		#if UNITY_ANDROID && !UNITY_EDITOR && !UNITY_FACEBOOK_BUILD
		textAsset = m_androidLeaderboardConfig;
		#endif
		
		if(textAsset != null && m_leaderboardDerrivedClassEnumType != null && !m_bLoadedLeaderboards)
		{	
			int iAchCount = 0;
			string[] lines = textAsset.text.Split('\n');
			char[] charsToTrim = {'"'};
			foreach(string s in lines)
			{
				int pos = s.IndexOf('=');
				if(pos >= 0)
				{
					string varName = s.Substring(0,pos).Trim();
					string restOfLine = s.Substring(pos+1);
					string[] parts = restOfLine.Split(';');
					
					string leaderboardID = parts[0].Trim().Trim(charsToTrim);
					int leaderboardInternalID = (int)System.Enum.Parse(m_leaderboardDerrivedClassEnumType, varName);
					LeaderboardData_c leaderboardData = new LeaderboardData_c(leaderboardID);
					
					m_leaderboardData.Add(leaderboardInternalID, leaderboardData);
					
					++iAchCount;
				}
			}
		
			Log(string.Format("{0} leaderboards loaded from {1}", iAchCount, textAsset.name));
			m_bLoadedLeaderboards = true;
		}
	}
	#endregion
	
	#region helper functions
	protected void Log(string s)
	{
		if(m_bAchievementDebuggingEnabled)
		{
			DebugOut.Log("Achievement Debugging: " + s);
		}
	}
	
	void AddPending(int internalId, float progress)
	{
		if(m_pendingAchievements.ContainsKey(internalId))
		{
			// we don't want to lose achievement progress update requests that come in before
			// any earlier ones have an opportunity to get logged in PSN
			m_pendingAchievements[internalId] = System.Math.Max(progress, m_pendingAchievements[internalId]);
		}
		else
		{
			m_pendingAchievements.Add(internalId, progress);
		}
	}
	
	
	protected void InternalEarnedAchievementProgress(int achievementId, string sID, float progress)
	{
		if (Application.isEditor)
		{
			return;
		}
	
		bool bHadValidData = false;
		if(m_achievementData.ContainsKey(achievementId))
		{	
			bHadValidData = true;
			
			// we don't want to cause an increase in network traffic for the 
			// scenario where we complete it always for some reason. 
			if(progress >= 100f && !m_achievementData[achievementId].m_completionAuthenticated)
			{
				m_achievementData[achievementId].m_completionPercentage = progress;
				PlayGameServices.unlockAchievement(m_achievementData[achievementId].m_achievementExternalId, true);
			}
		}
		
		if(!bHadValidData)
		{
			Log("Have no valid information to give achievement award with, despite request from game code to report progress.");
			if(m_authenticationStage != AuthenticationStage_e.AS_SUCCESS)
				AddPending(achievementId, progress);
		}
	}
	#endregion
	
	#region Events from platform services plugin

	#region Login
	void AuthenticationSucceeded(string userID)
	{
		Log("Authentication succeeded");
		m_authenticationStage = AuthenticationStage_e.AS_SUCCESS;
		InitAchievments();
		InitLeaderboards();
	}
	
	void AuthenticationFailed(string error)
	{
		Log("Authentication failed: " + error);
		m_authenticationStage = AuthenticationStage_e.AS_FAIL;
	}
	#endregion
	
	#region Achievements
	void UpdateAchievementFailed(string achievementId, string error)
	{
		Log(string.Format("Failed to update achievement{0} because of error: {1}", achievementId, error));
		
		foreach(int intID in m_achievementData.Keys)
		{
			if(m_achievementData[intID].m_achievementExternalId == achievementId)
			{
				AddPending(intID, m_achievementData[intID].m_completionPercentage);
				break;
			}
		}
	} 
	
	void UpdateAchievementSucceeded(string achievementId, bool newlyUnlocked)
	{
		foreach(int intID in m_achievementData.Keys)
		{
			if(m_achievementData[intID].m_achievementExternalId == achievementId)
			{
				AchievementUnlocked(intID);
				break;
			}
		}
	}

	#endregion
	
	#region Leaderboards
	
	void SubmitLeaderboardScoreFailed(string leaderboardID, string error)
	{
		Log(string.Format("Failed to update leaderboard{0} because of error: {1}", leaderboardID, error));
		
		foreach(int id in m_leaderboardData.Keys)
		{
			if(m_leaderboardData[id].m_leaderboardID == leaderboardID)
			{
				AddPendingLeaderboard(id, m_leaderboardData[id].m_score);
				break;
			}
		}
	}
	
	void SubmitLeaderboardScoreSucceeded(string leaderboardID, Dictionary<string, object> extraData)
	{
		Log(string.Format("Updated leaderboard score for board: {0}", leaderboardID));
	}
	
	#endregion
		
	#endregion
	
	void AchievementUnlocked(int achievementId)
	{
		m_achievementData[achievementId].m_completionAuthenticated = true;
		if(m_achievementData[achievementId].m_completionPercentage >= 100f)
		{
		}
	}
	
	protected void InternalSubmitLeaderboardScore(int leaderboardID, int score)
	{
		if(m_leaderboardData.ContainsKey(leaderboardID))
		{
			m_leaderboardData[leaderboardID].m_score = score;
			PlayGameServices.submitScore(m_leaderboardData[leaderboardID].m_leaderboardID, score);
		}
		else
		{
			Log("Trying to submit score to invalid leaderboard. Name is: " + leaderboardID);
			if(m_authenticationStage != AuthenticationStage_e.AS_SUCCESS)
				AddPendingLeaderboard(leaderboardID, score);
		}
	}
	
	protected void InternalShowLeaderboard(int leaderboardID)
	{
		PlayGameServices.showLeaderboard(m_leaderboardData[leaderboardID].m_leaderboardID, GPGLeaderboardTimeScope.AllTime);
	}
	
	void AddPendingLeaderboard(int leaderboardID, int score)
	{
		if(m_pendingLeaderboardScores.ContainsKey(leaderboardID))
		{
			m_pendingLeaderboardScores[leaderboardID] = System.Math.Max(score, m_pendingLeaderboardScores[leaderboardID]);
		}
		else
		{
			m_pendingLeaderboardScores.Add(leaderboardID, score);
		}
	}
	
	IEnumerator ProcessPending()
	{
		while(true)
		{
			if(m_authenticationStage == AuthenticationStage_e.AS_SUCCESS)
			{
				if(m_pendingAchievements.Count > 0)
				{
	                Dictionary<int,float> toProcess = new Dictionary<int, float>(m_pendingAchievements);
	                m_pendingAchievements.Clear();
	                foreach(int id in toProcess.Keys) 
					{
						InternalEarnedAchievementProgress(id, id.ToString(), toProcess[id]);
	                }
				}
				
				if(m_pendingLeaderboardScores.Count > 0)
				{
	                Dictionary<int,int> toProcess = new Dictionary<int, int>(m_pendingLeaderboardScores);
	                m_pendingLeaderboardScores.Clear();
	                foreach(int id in toProcess.Keys) 
					{
						InternalSubmitLeaderboardScore(id, toProcess[id]);
	                }
				}
			}
			yield return new WaitForSeconds(5f);
		}
	}
	#region member variables
	class AchievementData_c
	{
		public int m_achievementInternalId;
		public string m_achievementExternalId;
		public float m_completionPercentage;
		public bool m_completionAuthenticated;
		public string m_descTitle;
		public string m_descUnachieved;
		public string m_descAchieved;
		
		public AchievementData_c()
		{
			m_completionPercentage = 0f;
			m_completionAuthenticated = false;
		}
	}

	enum AuthenticationStage_e
	{
		AS_MIN,
		AS_NOT_YET_ATTEMPTED,
		AS_PENDING,
		AS_SUCCESS,
		AS_FAIL,
		AS_MAX
	}
	const float m_authenticationRetryDelay = 25f;
	AuthenticationStage_e m_authenticationStage = AuthenticationStage_e.AS_NOT_YET_ATTEMPTED;
	
	// whilst the user is not logged in, it is these that we store for later
	// and in the event of saying the platform SDK crash with no idea of logging in
	// these can also be used to store any other data
	Dictionary<int, float> m_pendingAchievements = new Dictionary<int, float>();
	Dictionary<int, AchievementData_c> m_achievementData = new Dictionary<int, AchievementData_c>();
	
	#region Leaderboards
	class LeaderboardData_c
	{
		public ILeaderboard m_leaderboard;
		public string m_leaderboardID;
		public int m_score;
		
		public LeaderboardData_c(string leaderboardID)
		{
			m_leaderboard = Social.CreateLeaderboard ();
			m_leaderboard.id = leaderboardID;
			m_leaderboardID = leaderboardID;
			m_score = 0;
			
			RefreshScores();
		}
		
		public void RefreshScores()
		{
			m_leaderboard.LoadScores (result => {
				if (result)
				{
					DebugOut.Log("Received " + m_leaderboard.scores.Length + " scores");
				}
				else
				{
					DebugOut.Log("Error retrieving leaderboard scores");
				}
			});
		}
	}
	
	Dictionary<int, LeaderboardData_c> m_leaderboardData = new Dictionary<int, LeaderboardData_c>();
	Dictionary<int, int> m_pendingLeaderboardScores = new Dictionary<int, int>();
	#endregion
	
	
	public TextAsset m_achivementConfig;
	public TextAsset m_androidAchivementConfig;
	public TextAsset m_steamAchivementConfig;
	bool m_bLoadedAchievements = false;

	public TextAsset m_leaderboardConfig;
	public TextAsset m_androidLeaderboardConfig;
	public TextAsset m_steamLeaderboardConfig;
	bool m_bLoadedLeaderboards = false;
	
	bool m_bAchievementDebuggingEnabled = true;
	const float m_pendingUpdateDelay = 5f;
	
    System.Type m_achievementDerrivedClassEnumType;
	System.Type m_leaderboardDerrivedClassEnumType;
	#endregion
}
