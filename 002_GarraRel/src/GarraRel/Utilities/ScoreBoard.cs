/*
 * Keeps a float score for each key, either overwritten or added to, and ranks the keys from
 * highest to lowest score on request.
 */
using System.Collections.Generic;

namespace GarraRel.Utilities
{
    public class ScoreBoard<T>
    {
        #region Constructors
        public ScoreBoard()
        {
            _Values = new Dictionary<T, float>();
        }

        public ScoreBoard(Dictionary<T, float> dictionary)
        {
            // The given dictionary is kept by reference, not copied, so changes on either side
            // show in both, and its comparer decides key equality.
            _Values = dictionary;
        }
        #endregion

        #region Data
        private readonly Dictionary<T, float> _Values;
        #endregion

        #region Implementation
        public void SetScore(T key, float score)
        {
            if (_Values.ContainsKey(key))
            {
                _Values[key] = score;
            }
            else
            {
                _Values.Add(key, score);
            }
        }

        public void AddScore(T key, float score)
        {
            if (_Values.ContainsKey(key))
            {
                _Values[key] += score;
            }
            else
            {
                _Values.Add(key, score);
            }
        }

        public List<KeyValuePair<T, float>> GetLeaderBoard()
        {
            List<KeyValuePair<T, float>> leaderBoard = new List<KeyValuePair<T, float>>(_Values);

            // Sorted in descending order of value. List.Sort is unstable, so keys with equal
            // scores come back in no fixed order.
            leaderBoard.Sort((x, y) => y.Value.CompareTo(x.Value));

            return leaderBoard;
        }
        #endregion
    }
}
