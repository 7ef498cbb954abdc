/*
 * Tuning asset for one location's game. It holds block sizes and hit limits, slide speed and its
 * growth, streak growth, checkpoint spacing, and coin formulas per hit grade. StartSize is applied
 * directly as a block's local scale, so the sizes share those units.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Utils;

namespace Tower
{
    [Serializable, CreateAssetMenu(fileName = "BuildingSettings", menuName = "Scriptable Objects/Building Settings Normal")]
    public class BuildingSettings : ScriptableObject
    {
        [Header("Sizes")]
        [Tooltip("Начальный размер блока башни")]
        public Vector3 StartSize = new Vector3(650f, 100f, 650f);
        [Tooltip("Высота основания башни")]
        public float GroundHeight = 300f;
        [Tooltip("Минимальный размер блока, при котором заканчивается игра")]
        public float MinBlockSize = 20f;
        [Tooltip("Допустимый размер смещения для 'идеального' попадания")]
        public float PerfectDelta = 20f;
        [Tooltip("Допустимый размер смещения для 'хорошего' попадания")]
        public float GoodDelta = 40f;

        [Header("Speed")]
        [Tooltip("Стартовая скорость анимации движения блока")]
        public float StartBlockSpeed = 600f;
        [Tooltip("Тип анимации перемещения блока, Linear - обычная, InOut - с ускорением у центра")]
        public Ease MovingEaseType = Ease.Linear;
        [Tooltip("На сколько увеличивается скорость за каждый этаж")]
        public float SpeedPerBlock = 20f;
        [Tooltip("На сколько увеличивается скорость за стрик")]
        public float SpeedPerStreak = 10f;
        [Tooltip("На сколько будет отъезжать блок от основания башни")]
        public float AnimationDelta = 100f;

        [Header("Streak")]
        [Tooltip("При стольких идеальных попаданиях блок начнет увеличиваться")]
        public int ExtendBlockAfterStreak = 5;
        [Tooltip("Размер увеличения платформы при идеальном попадании")]
        public float ExtendSize = 50f;

        [Header("Checkpoint")]
        [Tooltip("Чекпоинты каждые N блоков")]
        public int CheckpointEvery = 5;

        [Header("Hit rewards")]
        [Tooltip("Сколько получим монет за обычное попадание")]
        public Formula NormalHitCoins = new Formula("x");
        [Tooltip("Сколько получим монет за хорошее попадание")]
        public Formula GoodHitCoins = new Formula("x");
        [Tooltip("Сколько получим монет за отличное попадание")]
        public Formula PerfectHitCoins = new Formula("x");
    }
}
