/*
 * Data classes for slides and their answers, filled by QuestionsXmlParser; Question also works out
 * whether a slide carries a question and which answer lines to show, letter-labelled and, for
 * ordered questions, numbered by position.
 */
using System;
using System.Linq;

namespace CYTEVIO.Client.Shared
{
    public class Answer
    {
        #region Properties

        public string Text { get; set; }
        public bool Correct { get; set; }
        #endregion Properties
    }

    public class Question
    {
        #region Nested Types

        public enum CorrectAnswersModeEnum
        {
            Single,
            Multiple,
            Ordered,
            NotApplicable
        }

        public enum InputTypeEnum
        {
            Default,
            Number,
            Letter,
            Text,
        }

        public enum ResponseModeEnum
        {
            Single,
            Multiple
        }

        /// <summary>
        /// Unknown has the value 0 and is the parser's fallback for unmatched Type text.
        /// </summary>
        public enum SlideType
        {
            Unknown,
            Question = 1,
            TestQuestion = 2,
            Banner = 3,
            EndOfRound = 4,
            Demographic = 5,
            LastManStanding = 6,
            AudienceResponse = 7,
            Wager = 8,
            Minigame = 9,
            MajorityRules = 10,
            JeopardyRound = 11,
            TriviaLadderRound = 12
        }
        #endregion Nested Types

        #region Properties

        public Answer[] Answers { get; set; }
        public int Index { get; set; }

        public int? QuestionIndex { get; set; }
        public string Text { get; set; }
        public string Notes { get; set; }
        public string CorrectAnswer { get; set; }
        public bool HasVideo { get; set; }
        public bool HasSound { get; set; }
        public byte[] Thumbnail { get; set; }
        public SlideType Type { get; set; }
        public CorrectAnswersModeEnum CorrectAnswersMode { get; set; }
        public ResponseModeEnum ResponseMode { get; set; }
        public InputTypeEnum InputType { get; set; }
        public bool Done { get; set; }
        public bool Current { get; set; }

        public bool HasQuestion
        {
            get
            {
                // False only for EndOfRound, JeopardyRound, Minigame and TriviaLadderRound; every
                // other type, Unknown included, counts as having a question.
                return (!((Type == SlideType.EndOfRound) || (Type == SlideType.JeopardyRound) || (Type == SlideType.Minigame) || (Type == SlideType.TriviaLadderRound)));
            }
        }

        public string[] DisplayableAnswers
        {
            get
            {
                var val = new string[0];

                if (Answers != null)
                {
                    val = Answers.Select(answer => answer.Text).ToArray();

                    // Letters are added only with two or more answers: ["Red","Blue"] becomes "(A)
                    // Red" and "(B) Blue", while a single answer is shown bare.
                    if (val.Length > 1)
                    {
                        for (int i = 0; i < val.Length; i++)
                        {
                            val[i] = string.Format("({0}) {1}", Convert.ToChar(65 + i), val[i]);
                        }
                    }

                    // CorrectAnswer lists answer letters in the right order, and each answer gets
                    // its 1-based place in that list: with three answers and "cab", A is 2nd, B
                    // 3rd and C 1st, giving "(A) Red - 2", "(B) Blue - 3", "(C) Green - 1".
                    // CorrectAnswer must be non-null and no longer than the answer list, or val[i]
                    // falls outside the array.
                    if (CorrectAnswersMode == CorrectAnswersModeEnum.Ordered)
                    {
                        var indexString = CorrectAnswer.ToUpper();

                        for (int i = 0; i < indexString.Length; i++)
                        {
                            var answerLetter = Convert.ToChar(i + 65);

                            var correctIndex = indexString.IndexOf(answerLetter) + 1;

                            if (correctIndex > 0)
                            {
                                val[i] = string.Format("{0} - {1}", val[i], correctIndex);
                            }
                        }
                    }
                }

                // With null or empty answers, the correct answer text is returned as the only
                // line.
                if (val.Length == 0)
                {
                    val = new string[] { CorrectAnswer };
                }

                return val;
            }
        }
        #endregion Properties
    }
}
