using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Saves
{
    /// <summary>
    /// Информация об онлайн сохранении
    /// </summary>
    [Serializable]
    public class OnlineSaveData
    {
        /// <summary>
        /// Id девайса
        /// </summary>
        public string DeviceId = string.Empty;

        /// <summary>
        /// Id в Фейсбуке
        /// </summary>
        public string FacebookId = string.Empty;

        /// <summary>
        /// Никнейм игрока
        /// </summary>
        public string PlayerDisplayName = string.Empty;

        /// <summary>
        /// Выбранный аватар
        /// </summary>
        public string SelectedAvatar = string.Empty;

        /// <summary>
        /// Репутация
        /// </summary>
        public double Prestige;

        /// <summary>
        /// Кристаллы
        /// </summary>
        public int Gems;

        /// <summary>
        /// Время последнего обновления
        /// </summary>
        public string UpdatedAt = DateTime.UtcNow.ToString("O");

        /// <summary>
        /// Оставшееся время x2-бустера
        /// </summary>
        public double X2BoosterDurationSeconds;

        /// <summary>
        /// Время запуска x2-бустера
        /// </summary>
        public string X2BoosterUseTime = string.Empty;

        /// <summary>
        /// Индекс следующего чуда
        /// </summary>
        public int NextWonderIndex;

        /// <summary>
        /// Получение награды за фейсбук
        /// </summary>
        public bool FacebookRewardReceived;

        /// <summary>
        /// Кол-во подарков в основном хранилище (бесконечность)
        /// </summary>
        public int GiftsReceived = 1;

        /// <summary>
        /// Кол-во подарков в дополнительном хранилище (10. backwardscompatible)
        /// </summary>
        public int GiftsStreak;

        /// <summary>
        /// Время последнего использования подарка
        /// </summary>
        public string GiftLastUseTime = string.Empty;

        /// <summary>
        /// Максимальное кол-во подарков, полученных подряд
        /// </summary>
        public int MaxGiftsStreak;


        /// <summary>
        /// Совершенные донаты
        /// Каждая строка должна сосоять из 3-х значений, разделенных '|': ItemName, Count и Transactions (транзакции разделены табуляцией)
        /// </summary>
        public string[] Donates = new string[0];
        
        /// <summary>
        /// Статус туториалов
        /// </summary>
        public bool Tutorials = true;

        /// <summary>
        /// Статус просмотра конкретных туториалов
        /// </summary>
        public string[] TutorialScreens = new string[0];

        /// <summary>
        /// Отображать рейтинговый попап или нет
        /// </summary>
        public bool RateGame = true;

        /// <summary>
        /// Значение 1000 необходимо для корректного отображения основного результата Top1000
        /// </summary>
        public int LeaderboardTopResult = 1000;

        /// <summary>
        /// При -1 значении игрок не участвует в лидерборде
        /// </summary>
        public int LeaderboardCurrentResult = -1;

        /// <summary>
        /// Покупки, за которые можно получить награду
        /// </summary>
        public string[] Purchases = new string[0];
        
        /// <summary>
        /// Выполненные квесты
        /// </summary>
        public string[] Quests = new string[0];

        /// <summary>
        /// Серия идеальных результатов. Максимальное значение - 10
        /// </summary>
        public int PerfectStreakAchiev;

        /// <summary>
        /// кол-во чудес, которые можно улучшить за репутацию
        /// </summary>
        public int WondersByPrestige;

        /// <summary>
        /// Пользователь был донатером или нет
        /// </summary>
        public bool Donated;

        /// <summary>
        /// Кол-во просмотренных видеорекламы за день
        /// </summary>
        public int VideoAdCount;

        /// <summary>
        /// Кол-во проведенных игр в башне за день
        /// </summary>
        public int TowerGamesCount;

        /// <summary>
        /// Игровые локации
        /// </summary>
        public LocationSaveData[] Locations;

        /// <summary>
        /// Достижения
        /// </summary>
        public AchievementSaveData[] Achievements;

        /// <summary>
        /// Чудеса и их улучшения
        /// </summary>
        public WonderSaveData[] Wonders;

        /// <summary>
        /// Статус автосбора
        /// </summary>
        public bool AutocollectOff;

        public string Compress()
        {
            return Compress(this);
        }

        public static string Compress(OnlineSaveData save)
        {
            var json = JsonUtility.ToJson(save);
            
            var byteArrayBefore = Encoding.UTF8.GetBytes(json);
            // Pipeline: JSON, then UTF-8 bytes, then LZMA, then Base64 text. Decompress must undo
            // these steps in exactly the reverse order.
            var byteArrayAfter = LZMAtools.CompressByteArrayToLZMAByteArray(byteArrayBefore);
            return Convert.ToBase64String(byteArrayAfter);
        }


        public static OnlineSaveData Decompress(string base64)
        {
            // Malformed Base64 makes FromBase64String throw; nothing here catches it.
            var byteArray = Convert.FromBase64String(base64);
            var decompressed = LZMAtools.DecompressLZMAByteArrayToByteArray(byteArray);
            var json = Encoding.UTF8.GetString(decompressed);

            return JsonUtility.FromJson<OnlineSaveData>(json);
        }
        
        public List<PurchaseData> GetPurchases()
        {
            var result = new List<PurchaseData>();
            foreach (var donate in Donates)
            {
                // Two formats are accepted: "name|count" and "name|count|tx1\ttx2". Entries with
                // any other number of fields are dropped without notice.
                var donateArray = donate.Split('|');
                if (donateArray.Length == 2)
                {
                    var purchaseData = new PurchaseData();
                    purchaseData.ItemName = donateArray[0];
                    purchaseData.Count = 0;
                    purchaseData.Transactions = new List<string>();
                    // If parsing fails, Count stays 0, so a bad count is ignored rather than
                    // rejected.
                    int.TryParse(donateArray[1], out purchaseData.Count);

                    result.Add(purchaseData);
                }
                else if (donateArray.Length == 3)
                {
                    PurchaseData purchaseData = new PurchaseData();
                    purchaseData.ItemName = donateArray[0];
                    purchaseData.Count = 0;
                    int.TryParse(donateArray[1], out purchaseData.Count);

                    // The third field is split on tabs; an empty third field gives one empty
                    // transaction string.
                    string[] transactions = donateArray[2].Split('\t');
                    
                    purchaseData.Transactions = new List<string>();
                    purchaseData.Transactions.AddRange(transactions);
                    
                    result.Add(purchaseData);
                }
                
            }

            return result;
        }
        
        public int GetPurchasesCount()
        {
            int result = 0;
            // Re-parses Donates on each call; the result is the sum of Count over all parsed
            // entries.
            foreach (var purchaseDate in GetPurchases())
            {
                result += purchaseDate.Count;
            }

            return result;
        }

        public static string[] SerializeDonates(List<PurchaseData> donates)
        {
            var result = new List<string>();

            foreach (var donate in donates)
            {
                // Always writes the three-field form, so older two-field entries come back as
                // three fields on the next save. A '|' or tab inside a name or transaction would
                // break parsing.
                var transactions = string.Join("\t", donate.Transactions.ToArray());
                var donateString = string.Format("{0}|{1}|{2}", donate.ItemName, donate.Count, transactions);
                result.Add(donateString);
            }
            
            return result.ToArray();
        }
    }
}
