/*
 * Plain data for one question. correctIndex picks the right entry in answers, and the constructor
 * stores the given list itself, replacing the empty default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace FlashbackSorceress
{
    public class SphinxQuestion
    {
        public int correctIndex;
        public bool repeat;

        public string question = string.Empty;

        public List<string> answers = new List<string>();

        public SphinxQuestion(string question, int correctIndex, List<string> answers, bool repeat = false)
        {
            this.question = question;
            this.correctIndex = correctIndex;
            this.answers = answers;
            this.repeat = repeat;
        }
    }
}
