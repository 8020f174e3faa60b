/*
 * Describes a question with its input mode, visual effect, option flags, text, answers, pictures,
 * timing and wager data, mostly under short JSON keys. The computed members are marked JsonIgnore;
 * they derive counts and kinds from the stored fields and are never serialized. Each new instance
 * gets a fresh Identity and starts with InputType set to Default.
 */
using Newtonsoft.Json;
using System;

namespace CYTEVIO.DataTypes
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("InputType: {InputType}")]
    public class QuestionSummary
    {
        /// <summary>
        /// Each value has an explicit number and is serialized as an integer by default, so
        /// existing values must keep their numbers.
        /// </summary>
        public enum InputTypeEnum
        {
            Unknown = 0,
            Default = 1,
            Disabled = 2,
            Buzzer = 3,
            MultipleChoice = 4,
            Number = 5,
            Letter = 6,
            Text = 7,
            Banner = 8,
            Legacy = 9,
            Keypad = 10,
            Infinite = 11,
            TrueFalse = 12,
            FourOptionsTwoColumns = 13,
            FourOptionsColourOptions = 14,
            FourOptionsSafeQuestion = 15
        }

        public enum EffectEnum
        {
            None = 0,
            Blur = 1,
            Mosaic = 2,
            Twist = 3,
            Spotlight = 4,
            Water = 5,
            Tile = 6,
            Checker = 7,
            Puzzle = 8,
            Zoom = 9
        }

        /// <summary>
        /// The flags combine bitwise; JokersAllowed with ShuffleLetterKeyboard is 8 plus 1, which
        /// is stored as 9.
        /// </summary>
        [Flags]
        public enum OptionsType
        {
            None = 0,
            ShuffleLetterKeyboard = 1,
            MovingLetterKeyboard = 2,
            SlowMovingLetterKeyboard = 4,
            JokersAllowed = 8
        }

        [JsonProperty("n")]
        public int Number { get; set; }

        /// <summary>
        /// A new Guid is made for each constructed instance, and Json.NET overwrites it when the
        /// JSON contains an id.
        /// </summary>
        [JsonProperty("id")]
        public Guid Identity { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Starts as Default rather than Unknown, so a fresh summary counts as a question under
        /// IsQuestion.
        /// </summary>
        [JsonProperty("it")]
        public InputTypeEnum InputType { get; set; } = InputTypeEnum.Default;

        [JsonProperty("tq")]
        public int TotalQuestions { get; set; }

        [JsonProperty("ca")]
        public int CorrectAnswers { get; set; }

        [JsonProperty("qt")]
        public string QuestionText { get; set; }

        [JsonProperty("pt")]
        public int Points { get; set; }

        [JsonProperty("io")]
        public bool IsOrdered { get; set; }

        [JsonProperty("imr")]
        public bool IsMultiResponse { get; set; }

        [JsonProperty("ims")]
        public bool IsManualStart { get; set; }

        [JsonProperty("ea")]
        public bool EveryoneAnswers { get; set; }

        [JsonProperty("iaj")]
        public bool IsAutoJudge { get; set; }

        [JsonProperty("ib")]
        public bool IsBingo { get; set; }

        [JsonProperty("cra")]
        public bool CanReviseAnswer { get; set; }

        [JsonProperty("e")]
        public EffectEnum Effect { get; set; }

        [JsonProperty("a")]
        public string[] Answers { get; set; }

        [JsonProperty("p")]
        public byte[][] Pictures { get; set; }

        [JsonProperty("pu")]
        public string[] PictureUrls { get; set; }

        [JsonProperty("ct")]
        public int CountdownTime { get; set; }

        /// <summary>
        /// The type is unsigned, so the delay can never be negative.
        /// </summary>
        [JsonProperty("dba")]
        public uint DelayBeforeAnswer { get; set; }

        /// <summary>
        /// Has no short key attribute, unlike the members around it.
        /// </summary>
        public bool HideAnswers { get; set; }

        /// <summary>
        /// The keys are integers, which Json.NET writes as JSON property names.
        /// </summary>
        [JsonProperty("wcns")]
        public System.Collections.Generic.Dictionary<int, int[]> WagerCoins { get; set; }

        [JsonProperty("wtp")]
        public Wager.WagerType WagerType { get; set; }

        [JsonProperty("pl")]
        public string PicLink { get; set; }

        [JsonProperty("o")]
        public OptionsType Options { get; set; }

        /// <summary>
        /// False for a null array and for an empty array.
        /// </summary>
        [JsonIgnore]
        public bool HasPictures => Pictures != null && Pictures.Length > 0;

        [JsonIgnore]
        public bool HasAnswers => Answers != null && Answers.Length > 0;

        /// <summary>
        /// Answers take priority over pictures: with 4 answers and 2 pictures the count is 4, with
        /// no answers and 3 pictures it is 3, and with neither it is 0.
        /// </summary>
        [JsonIgnore]
        public int AnswerOrPictureCount
        {
            get
            {
                if (this.HasAnswers)
                    return this.Answers.Length;
                if (this.HasPictures)
                    return this.Pictures.Length;
                return 0;
            }
        }

        /// <summary>
        /// False for Disabled, Banner, Legacy and Unknown, and true for the other twelve
        /// InputTypeEnum values.
        /// </summary>
        [JsonIgnore]
        public bool IsQuestion
        {
            get
            {
                return this.InputType != InputTypeEnum.Disabled && this.InputType != InputTypeEnum.Banner &&
                       this.InputType != InputTypeEnum.Legacy && this.InputType != InputTypeEnum.Unknown;
            }
        }
    }
}
