/*
 * Builds placeholder lorem-ipsum text from a fixed pool of words. The static constructor fills the
 * shared words array once, before either generator runs, and both GetWords and GetSentences only
 * read it, picking entries by uniform random index. GetWords returns one comma-joined run that
 * opens with the fixed phrase "Lorem ipsum dolor sit amet". GetSentences returns several such
 * runs, each ending in a period and a blank line, and only the first opens with that phrase. Each
 * call creates its own Random, so no random state carries over between calls.
 */
namespace BelleLio
{
    using System;
    using System.Linq;
    using System.Text;

    public static class Ipsum
    {
        /// <summary>
        /// Runs once before Ipsum is first used, so words is filled before either generator reads
        /// it. Entries repeat many times and keep trailing punctuation such as "aliqua." or
        /// "veniam,". Picks are uniform over positions, so a word listed more often shows up more
        /// often, and its punctuation is copied next to the ", " separator.
        /// </summary>
        static Ipsum()
        {
            words = new String[] {
                "reprehenderit", "dolore", "aliqua.", "esse", "consequat.", "magna", "veniam,", "enim", "veniam,", "minim",
                "laboris", "do", "nostrud", "Duis", "ea", "voluptate", "esse", "consequat.", "commodo", "ut",
                "fugiat", "Excepteur", "do", "irure", "do", "reprehenderit", "dolore", "aliqua.", "do", "consequat.",
                "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do", "nostrud", "Duis", "ea",
                "voluptate", "quis", "Ut", "commodo", "ut", "voluptate", "quis", "Ut", "commodo", "ut",
                "reprehenderit", "dolore", "aliqua.", "esse", "consequat.", "magna", "veniam,", "enim", "veniam,", "minim",
                "laboris", "do", "nostrud", "Duis", "ea", "voluptate", "esse", "consequat.", "commodo", "ut",
                "fugiat", "Excepteur", "do", "irure", "do", "reprehenderit", "dolore", "aliqua.", "do", "consequat.",
                "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do", "nostrud", "Duis", "ea",
                "voluptate", "quis", "Ut", "commodo", "ut", "voluptate", "quis", "Ut", "commodo", "ut",
                "reprehenderit", "dolore", "aliqua.", "esse", "consequat.", "magna", "veniam,", "enim", "veniam,", "minim",
                "laboris", "do", "nostrud", "Duis", "ea", "voluptate", "esse", "consequat.", "commodo", "ut",
                "fugiat", "Excepteur", "do", "irure", "do", "reprehenderit", "dolore", "aliqua.", "do", "consequat.",
                "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do", "nostrud", "Duis", "ea",
                "voluptate", "quis", "Ut", "commodo", "ut",
                "incididunt", "exercitation", "Lorem", "mollit", "sunt", "Ut", "dolor", "duis", "dolor", "culpa",
                "cillum", "velit", "elit", "officia", "Lorem", "et", "nostrud", "in", "amet,", "ex",
                "quis", "ut", "fugiat", "Excepteur", "do", "Duis", "do", "ea", "irure", "nostrud",
                "eiusmod", "qui", "aute", "deserunt", "commodo", "nisi", "in", "incididunt", "nostrud", "aliqua.",
                "labore", "ex", "culpa", "voluptate", "quis", "Ut", "commodo", "ut",
                "laboris", "eiusmod", "non", "esse", "consequat.", "do", "enim", "velit", "anim", "minim",
                "est", "nostrud", "Duis", "eu", "voluptate", "consequat.", "minim", "magna", "deserunt", "consectetur",
                "veniam,", "sit", "et", "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do",
                "minim", "Duis", "ea", "consequat.", "esse", "officia",
                "incididunt", "exercitation", "Lorem", "mollit", "sunt", "Ut", "dolor", "duis", "dolor", "culpa",
                "cillum", "velit", "elit", "officia", "Lorem", "et", "nostrud", "in", "amet,", "ex",
                "quis", "ut", "fugiat", "Excepteur", "do", "Duis", "do", "ea", "irure", "nostrud",
                "eiusmod", "qui", "aute", "deserunt", "commodo", "nisi", "in", "incididunt", "nostrud", "aliqua.",
                "labore", "ex", "culpa",
                "aliqua.", "labore", "enim", "culpa", "dolore", "et", "tempor", "id", "laboris", "eiusmod",
                "non", "cillum", "amet.", "do", "enim", "velit", "anim", "ex", "est",
                "voluptate", "quis", "Ut", "commodo", "ut",
                "laboris", "eiusmod", "non", "esse", "consequat.", "do", "enim", "velit", "anim", "minim",
                "est", "nostrud", "Duis", "eu", "voluptate", "consequat.", "minim", "magna", "deserunt", "consectetur",
                "veniam,", "sit", "et", "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do",
                "minim", "Duis", "ea", "consequat.", "esse", "officia",
                "incididunt", "exercitation", "Lorem", "mollit", "sunt", "Ut", "dolor", "duis", "dolor", "culpa",
                "cillum", "velit", "elit", "officia", "Lorem", "et", "nostrud", "in", "amet,", "ex",
                "quis", "ut", "fugiat",
                "Excepteur", "do", "irure", "do", "reprehenderit", "dolore", "aliqua.", "do", "consequat.",
                "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do", "nostrud", "Duis", "ea",
                "voluptate", "quis", "Ut", "commodo", "ut", "voluptate", "quis", "Ut", "commodo", "ut",
                "reprehenderit", "dolore", "aliqua.", "esse", "consequat.", "magna", "veniam,", "enim", "veniam,", "minim",
                "laboris", "do", "nostrud", "Duis", "ea", "voluptate", "esse", "consequat.", "commodo", "ut",
                "fugiat", "Excepteur", "do", "irure", "do", "reprehenderit", "dolore", "aliqua.", "do", "consequat.",
                "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do", "nostrud", "Duis", "ea",
                "voluptate", "quis", "Ut", "commodo", "ut", "voluptate", "quis", "Ut", "commodo", "ut",
                "reprehenderit", "dolore", "aliqua.",
                "ut", "irure", "ea", "consequat.", "consequat.", "nostrud", "aliqua.", "dolore", "veniam,", "Excepteur",
                "voluptate", "do", "magna", "esse", "enim", "do", "do", "veniam,", "reprehenderit", "laboris",
                "veniam,", "enim", "consequat.", "do", "minim", "veniam,", "Duis", "laboris", "magna", "Duis",
                "do", "esse", "nostrud", "minim", "fugiat", "commodo", "ea",
                "voluptate", "quis", "Ut", "commodo", "ut", "voluptate", "quis", "Ut", "commodo", "ut",
                "reprehenderit", "dolore", "aliqua.", "esse", "consequat.", "magna", "veniam,", "enim", "veniam,", "minim",
                "laboris", "do", "nostrud", "Duis", "ea", "voluptate",
                "reprehenderit", "dolore", "aliqua.", "esse", "consequat.", "magna", "veniam,", "enim", "veniam,", "minim",
                "laboris", "do", "nostrud", "Duis", "ea", "voluptate", "esse", "consequat.", "commodo", "ut",
                "fugiat", "Excepteur", "do", "irure", "do", "reprehenderit", "dolore", "aliqua.", "do", "consequat.",
                "magna", "veniam,", "enim", "veniam,", "minim", "laboris", "do", "nostrud", "Duis", "ea",
                "voluptate", "quis" };
        }

        /// <summary>
        /// Shared pool read by both generators; nothing in this class writes to it after the static
        /// constructor.
        /// </summary>
        private static string[] words;

        /// <summary>
        /// Returns NumWords words in total when NumWords is at least 5. The fixed five-word opening
        /// counts toward that total, so only NumWords - 5 random words follow it.
        /// </summary>
        public static string GetWords(int NumWords)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Lorem ipsum dolor sit amet");
            Random Randomizer = new Random();
            // If NumWords is 5 or less, the bound is zero or negative, so the loop is skipped and
            // the result is just "Lorem ipsum dolor sit amet.". For NumWords = 7, two random words
            // are added, giving "Lorem ipsum dolor sit amet, w1, w2.".
            for (int i = 0; i < NumWords-5; i++)
            {
                // Next(words.Length - 1) returns an index from 0 to words.Length - 2. Each random
                // word is preceded by ", ", so the whole result is one comma-joined clause closed
                // by the single period appended after the loop.
                sb.Append(", " + words[Randomizer.Next(words.Length-1)]);
            }
            sb.Append(".");

            return sb.ToString();
        }

        /// <summary>
        /// Builds NumSentences sentences, each with NumWords words; for the first sentence this
        /// holds only when NumWords is at least 5. If NumSentences is zero or less, the loop never
        /// runs and an empty string is returned.
        /// </summary>
        public static string GetSentences(int NumSentences, int NumWords)
        {
            StringBuilder sb = new StringBuilder();
            Random Randomizer = new Random();
            for (int i = 0; i < NumSentences; i++)
            {
                // Subtracts the words the sentence already starts with: five for the fixed opening
                // of the first sentence, one for the random lead word of every later sentence.
                // Example with NumWords = 6: sentence 0 is the opening plus 1 random word, and
                // each later sentence is 1 lead word plus 5 more, so all have six words.
                int num = NumWords - (0 != i ? 1 : 5);
                if (i == 0)
                    sb.Append("Lorem ipsum dolor sit amet");
                else
                    sb.Append(words[Randomizer.Next(words.Length - 1)]);
                for (int n = 0; n < num; n++)
                {
                    sb.Append(", " + words[Randomizer.Next(words.Length - 1)]);
                }
                // Two line breaks end every sentence, including the last, so each sentence stands
                // as its own paragraph and the returned text ends in a blank line.
                sb.Append("." + Environment.NewLine + Environment.NewLine);
            }
            return sb.ToString();
        }

    }

}
