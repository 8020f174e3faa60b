/*
 * Reads quiz XML into Question objects, one per Question element anywhere in the document, with
 * enum fields parsed from text and fallback values for missing or unmatched ones; null or empty
 * input returns an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CYTEVIO.Client.Shared
{
    class QuestionsXmlParser : XmlParser
    {
        public static Question[] Parse(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return new Question[0];

            var doc = XDocument.Parse(xml);
            var result = new List<Question>();
            foreach (var item in doc.Descendants("Question"))
            {
                // Text, Notes and Answer must exist as child elements since .Value is read
                // directly; Index, Sound and Video become 0 or false when their parse gives null,
                // while QuestionIndex keeps null.
                var question = new Question()
                {
                    Text = item.Element("Text").Value,
                    Notes = item.Element("Notes").Value,
                    CorrectAnswer = item.Element("Answer").Value,
                    Index = ParseIntElement(item.Element("Index")).GetValueOrDefault(),
                    QuestionIndex = ParseIntElement(item.Element("IndexQ")),
                    Type = ParseTypeElement(item.Element("Type")),
                    HasSound = ParseBoolElement(item.Element("Sound")).GetValueOrDefault(),
                    HasVideo = ParseBoolElement(item.Element("Video")).GetValueOrDefault(),
                    Thumbnail = ParseBase64Element(item.Element("Thumb")),
                    CorrectAnswersMode = ParseCorrectAnswerMode(item.Element("CorrectAnswersMode")),
                    ResponseMode = ParseResponseMode(item.Element("ResponseMode")),
                    InputType = ParseInputType(item.Element("InputType")),
                };

                // Descendants searches the whole question subtree, and each Answers element found
                // replaces question.Answers, so with several the last wins; with none, Answers
                // stays null.
                foreach (var asnwersNode in item.Descendants("Answers"))
                {
                    var answers = new List<Answer>();
                    foreach (var answerNode in asnwersNode.Descendants("Answer"))
                    {
                        // Text and Correct are attributes; bool.Parse accepts only "True" or
                        // "False" in any case and throws FormatException on other text, which ends
                        // the whole parse.
                        answers.Add(new Answer()
                        {
                            Text = answerNode.Attribute("Text").Value,
                            Correct = bool.Parse(answerNode.Attribute("Correct").Value)
                        });
                    }
                    question.Answers = answers.ToArray();
                }

                result.Add(question);
            }

            return result.ToArray();
        }

        static Question.SlideType ParseTypeElement(XElement element)
        {
            Question.SlideType result;

            // The Type element is required, since element.Value is read without a null check.
            // Enum.TryParse matches names case-sensitively and also accepts numbers, so "3" gives
            // Banner and "banner" gives Unknown.
            if (Enum.TryParse(element.Value, out result))
                return result;

            return Question.SlideType.Unknown;
        }

        static Question.CorrectAnswersModeEnum ParseCorrectAnswerMode(XElement element)
        {
            Question.CorrectAnswersModeEnum result;

            if (element != null)
            {
                if (Enum.TryParse(element.Value, out result))
                    return result;
            }
            // A missing element or unmatched text gives NotApplicable.
            return Question.CorrectAnswersModeEnum.NotApplicable;
        }

        static Question.ResponseModeEnum ParseResponseMode(XElement element)
        {
            Question.ResponseModeEnum result;

            if (element != null)
            {
                if (Enum.TryParse(element.Value, out result))
                    return result;
            }
            // A missing element or unmatched text gives Single.
            return Question.ResponseModeEnum.Single;
        }

        static Question.InputTypeEnum ParseInputType(XElement element)
        {
            Question.InputTypeEnum result;

            if (element != null)
            {
                if (Enum.TryParse(element.Value, out result))
                    return result;
            }
            // A missing element or unmatched text gives Default.
            return Question.InputTypeEnum.Default;
        }
    }
}
