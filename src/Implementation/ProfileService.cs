using DataAccess;
using DataAccess.Repository.Contract;
using Infrastructure.Services.Contract;
using Infrastructure.Shared;
using Microsoft.EntityFrameworkCore;
using Models;
using Shared;
using Shared.DTO.Catalogs;
using Shared.DTO.Parametrization.Resources.Reactives;
using Shared.DTO.Parametrization.Resources.Unreactives;
using Shared.Enums;
using Shared.ExtensionMethods;
using System.IO.Compression;
using static Shared.Constants;

namespace Infrastructure.Services.Implementation
{
    /// <summary>
    /// Declares no members, so every IProfileService member must come from BaseService or from
    /// default interface implementations.
    /// </summary>
    public class ProfileService : BaseService, IProfileService
    {
        /// <summary>
        /// Implicitly runs BaseService's parameterless constructor, so BaseService must keep one
        /// that this class can reach.
        /// </summary>
        public ProfileService()
        {

        }
    }
}
