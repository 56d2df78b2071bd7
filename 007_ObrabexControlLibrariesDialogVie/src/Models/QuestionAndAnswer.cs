namespace Obrabex.ControlLibraries.DialogViews.Models
{
    /// <summary>
    /// Holds a question and its answer as one pair.
    /// </summary>
    public class QuestionAndAnswer
    {
        public string Question { get; set; }
        public string Answer { get; set; }

        public override string ToString()
        {
            // A null Question or Answer appears as empty text in the result.
            return "Question=" + Question + ";Answer=" + Answer;
        }
    }
}
