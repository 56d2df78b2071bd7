/*
 * Abstract base for dialog requests. Each shared property (info panel, buttons, correlation id,
 * tags, matches, request tag) starts as an empty value, not null.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using System;
using System.Collections.Generic;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public abstract class DialogMessage
    {
        public InfoPanel InfoPanel { get; } = new InfoPanel();
        public Buttons Buttons { get; } = new Buttons();
        /// <summary>
        /// CorrelationId and Tags have internal setters, unlike the public Matches and RequestTag.
        /// </summary>
        public Guid CorrelationId { get; internal set; } = Guid.Empty;
        public IEnumerable<string> Tags { get; internal set; } = new List<string>();
        public IEnumerable<DlpMatch> Matches { get; set; } = new List<DlpMatch>();
        public RequestTag RequestTag { get; set; } = new RequestTag();
    }
}
