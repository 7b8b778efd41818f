/*
 * Gives derived services a unit of work and a mapper, which must be set whenever the object is
 * created.
 */
using AutoMapper;
using Infrastructure.Services.UnitOfWorks;

namespace Infrastructure
{
    public class BaseService
    {
        public required IUnitOfWork UnitOfWork { get; set; }
        public required IMapper Mapper { get; set; }
    }
}
