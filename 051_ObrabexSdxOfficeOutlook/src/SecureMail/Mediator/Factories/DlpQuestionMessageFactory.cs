using System;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories
{
    /// <summary>
    /// Factory implementation responsible for deciding which <see cref="IDlpQuestionMessageFactory" /> instance should be
    /// the default.
    /// </summary>
    /// <seealso cref="IDlpQuestionMessageFactory" />
    internal sealed class DlpQuestionMessageFactory : IDlpQuestionMessageFactory
    {
        /// <summary>
        /// Each question type is mapped to one of these three factories.
        /// </summary>
        private readonly IDlpQuestionMessageFactory _commonDlpQuestionMessageFactory;
        private readonly IDlpQuestionMessageFactory _multiLineDlpQuestionMessageFactory;
        private readonly IQuestionTypeResolver _questionTypeResolver;
        private readonly IDlpQuestionMessageFactory _singleLineDlpQuestionMessageFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpQuestionMessageFactory" /> class.
        /// </summary>
        /// <param name="questionTypeResolver">The question type resolver.</param>
        /// <param name="commonDlpQuestionMessageFactory">The common DLP question message factory.</param>
        /// <param name="singleLineDlpQuestionMessageFactory">The single line DLP question message factory.</param>
        /// <param name="multiLineDlpQuestionMessageFactory">The multi line DLP question message factory.</param>
        public DlpQuestionMessageFactory(IQuestionTypeResolver questionTypeResolver,
                                         ICommonDlpQuestionMessageFactory commonDlpQuestionMessageFactory,
                                         ISingleLineDlpQuestionMessageFactory singleLineDlpQuestionMessageFactory,
                                         IMultiLineDlpQuestionMessageFactory multiLineDlpQuestionMessageFactory)
        {
            _questionTypeResolver = questionTypeResolver;
            _commonDlpQuestionMessageFactory = commonDlpQuestionMessageFactory;
            _singleLineDlpQuestionMessageFactory = singleLineDlpQuestionMessageFactory;
            _multiLineDlpQuestionMessageFactory = multiLineDlpQuestionMessageFactory;
        }

        /// <summary>
        /// Creates the specified question using the question type.
        /// </summary>
        /// <param name="activeDemInfo">The active dem information.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>
        /// An instance of <see cref="DlpQuestionMessage" />.
        /// </returns>
        /// <seealso cref="IDlpQuestionMessageFactory.Create" />
        public DlpQuestionMessage Create(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Resolves the type from the raw question text. Default and MultiLine have their own
            // factories. Any other value, including types added later, goes to the single-line
            // factory. A null RequestTag throws before any of them is reached.
            return _questionTypeResolver.Resolve(activeDemInfo.RequestTag.Question) switch
            {
                QuestionType.Default => _commonDlpQuestionMessageFactory.Create(activeDemInfo, correlationId),
                QuestionType.MultiLine => _multiLineDlpQuestionMessageFactory.Create(activeDemInfo, correlationId),
                _ => _singleLineDlpQuestionMessageFactory.Create(activeDemInfo, correlationId)
            };
        }
    }
}
