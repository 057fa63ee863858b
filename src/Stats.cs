/*
 * Keeps coins, upgrades and scores in one shared instance and persists them as three
 * newline-separated lines in the file at filePath. LoadAllData replaces the lists from the file
 * and unlocks level levelId + 1 in LevelOverview for each loaded score. AddScore does the same
 * unlock and adds the score's coins, and SaveAllData writes everything back. RegisterLogger must
 * be called before loading or saving, because Log invokes the delegate directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

namespace Core
{
	class Stats
	{
		static Stats instance;

		public Level CurrentLevel;

		int coins;
		LevelOverview levelOverview;
		List<Score> scores;
		List<Upgrade> upgrades;

		string filePath;

		Action<string> log;
		public void RegisterLogger(Action<string> logger)
		{
			log = logger;
		}
		void Log(object message)
		{
			log(message.ToString());
		}

		Stats(string filePath, Action<string> logger = null)
		{
			levelOverview = LevelOverview.GetInstance();
			upgrades = new List<Upgrade>();
			scores = new List<Score>();
			this.filePath = filePath;
		}

		/// <summary>
		/// filePath only takes effect on the first call; later calls return the existing instance
		/// and ignore it.
		/// </summary>
		public static Stats GetInstance(string filePath)
		{
			return instance ?? (instance = new Stats(filePath));
		}

		public void LoadAllData()
		{
			if (File.Exists(filePath))
			{
				Log("loading stats from file");
				string data;
				using (var fileStream = new FileStream(filePath, FileMode.Open))
				{
					using (var streamReader = new StreamReader(fileStream))
					{
						data = streamReader.ReadToEnd ();
					}
				}

				Log(data);

				var lines = data.Split('\n');
				coins = int.Parse(lines[0]);
				upgrades = new List<Upgrade>();
				scores = new List<Score>();

				if(lines.Length > 1 && !string.IsNullOrEmpty(lines[1]))
				{
					var allUpgrades = lines[1].Split(':');
					foreach (var upgradeString in allUpgrades)
					{
						var upgrade = upgradeString.Split(';');
						var u = new Upgrade();
						u.Id = int.Parse(upgrade[0]);
						u.Bought = int.Parse(upgrade[1]) == 1;

						upgrades.Add(u);
					}
				}

				if(lines.Length > 2 && !string.IsNullOrEmpty(lines[2]))
				{
					var allScores = lines[2].Split(':');
					foreach (var scoreString in allScores)
					{
						var score = new Score(scoreString);
						scores.Add(score);
						levelOverview.UnlockLevel(score.levelId+1);
					}
				}
			}
			else
			{
				Log("could not find stats file");
			}
		}

		public void SaveAllData()
		{
			Log("saving stats to file");
			string data = string.Format("{0}\n", coins);

			if(upgrades.Any())
			{
				foreach (var upgrade in upgrades)
				{
					data += string.Format("{0};{1}:", upgrade.Id, (upgrade.Bought ? 1 : 0));
				}
				data = data.Remove(data.Length-1);
			}
			// This newline is written even with no upgrades, so scores stay on the third line;
			// loading skips the empty second line.
			data += "\n";

			if(scores.Any())
			{
				foreach (var score in scores)
				{
					// A score string containing ':' or a newline would be split apart when loaded.
					data += string.Format("{0}:", score.GetDataAsString());
				}
				data = data.Remove(data.Length-1);
			}

			using (var fileStream = new FileStream (filePath, FileMode.Create))
			{
				using(var streamWriter = new StreamWriter(fileStream))
				{
					streamWriter.Write (data);
				}
			}
		}

		public void AddScore(Score score)
		{
			scores.Add(score);
			coins += score.GetCoins;
			levelOverview.UnlockLevel(score.levelId+1);
		}
	}
}
