/*
 * Holds the users authorised for a media item, fetched from the injected access service.
 * AuthorisedUsers stays null until LoadAuthorisedUsers is called, and each call replaces the
 * previous list.
 */
using System.Collections.Generic;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Applications.SdxViewer.Services;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Applications.SdxViewer.ViewModels
{
    internal sealed class AccessViewModel 
    {
        private readonly IAccessService _accessService;

        public AccessViewModel(IAccessService accessService)
        {
            _accessService = accessService;
        }

        public void LoadAuthorisedUsers(MediaId mediaId)
        {
            AuthorisedUsers = _accessService.AccessModel(mediaId).AuthorisedUsers;
        }

        public IEnumerable<UserInformationModel> AuthorisedUsers { get; set; }
    }
}
