/*
 * Serializable name, path and timestamp of one quiz file, filled by QuizFilesXmlParser from each
 * Quizfile element.
 */
using System;

namespace CYTEVIO.Client.Shared
{
    [Serializable]
    public class AvailableQuizFile
    {
        #region Properties

        public string Name { get; set; }
        public string Path { get; set; }
        public DateTime TimeStamp { get; set; }

        #endregion Properties
    }
}
