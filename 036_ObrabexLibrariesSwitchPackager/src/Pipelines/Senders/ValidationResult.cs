/*
 * Represents one of three validation outcomes kept in a private enum. Outcomes are created only
 * through the static factories and read through the derived flags.
 */
namespace Obrabex.Libraries.SwitchPackager.Pipelines.Senders
{
    public sealed class ValidationResult
    {
        private readonly ValidationResultType _validationResultType;

        public bool IsCancelled => _validationResultType == ValidationResultType.Cancelled;
        public bool SendAnonymously => _validationResultType == ValidationResultType.AnonymousSend;
        /// <summary>
        /// True only for PipelineSend, since the enum has exactly three values and this excludes
        /// the other two.
        /// </summary>
        public bool ShouldPipelineSend => !SendAnonymously && !IsCancelled;

        private ValidationResult(ValidationResultType validationResultType)
        {
            _validationResultType = validationResultType;
        }

        /// <summary>
        /// Each factory property returns a new instance, so compare results through the flags, not
        /// by reference.
        /// </summary>
        public static ValidationResult AnonymousSend => new ValidationResult(ValidationResultType.AnonymousSend);
        public static ValidationResult Cancelled => new ValidationResult(ValidationResultType.Cancelled);
        public static ValidationResult PipelineSend => new ValidationResult(ValidationResultType.PipelineSend);

        private enum ValidationResultType
        {
            Cancelled,
            AnonymousSend,
            PipelineSend
        }
    }
}
