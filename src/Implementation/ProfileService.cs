/*
 * Defines a class that derives from BaseService and implements IProfileService, adding only an
 * empty constructor.
 */
using DataAccess;
using Infrastructure.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models;
using Shared;
using System.IO.Compression;

namespace Infrastructure.Services.Implementation
{
    public class ProfileService : BaseService, IProfileService
    {
        /// <summary>
        /// Takes no arguments and runs no code of its own.
        /// </summary>
        public ProfileService()
        {

        }
    }
}
