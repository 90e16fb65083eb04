/*
 * Sets up an AutoMapper profile that maps a RecentSecret onto another RecentSecret, copying nine
 * named properties and ignoring every other member. The CS1591 missing-XML-comment warning is
 * turned off around the class and turned back on after it.
 */
#pragma warning disable CS1591

namespace LocalStorageServices
{
    internal class RecentSecretProfile : AutoMapper.Profile
    {
        /// <summary>
        /// The map is registered only when this constructor runs, so the profile does nothing until
        /// it is added to a mapper configuration.
        /// </summary>
        public RecentSecretProfile()
        {
            // Each ForMember copies the same-named property across. ForAllOtherMembers with Ignore
            // leaves any other destination member at its default or existing value, so a new
            // RecentSecret property is not copied unless it gets its own ForMember here.
            CreateMap<Dratanor.ConnectionManager.Common.Models.RecentSecret,Dratanor.ConnectionManager.Common.Models.RecentSecret>().ForMember(c_id => c_id.Id, c_id_options => c_id_options.MapFrom(csid => csid.Id)).ForMember(csrid => csrid.SecretRepositoryId, csrid_options => csrid_options.MapFrom(csrid => csrid.SecretRepositoryId)).ForMember(rst => rst.RecentSecretType, rst_options => rst_options.MapFrom(rs => rs.RecentSecretType)).ForMember(co => co.ConnectedOn, co_options => co_options.MapFrom(rs => rs.ConnectedOn)).ForMember(name => name.Name, name_options => name_options.MapFrom(ent => ent.Name)).ForMember(secretRepositoryName => secretRepositoryName.SecretRepositoryName, secretRepositoryName_options => secretRepositoryName_options.MapFrom(rs => rs.SecretRepositoryName)).ForMember(secretServerTempleteName => secretServerTempleteName.SecretServerTempleteName, secretServerTempleteName_options => secretServerTempleteName_options.MapFrom(rs => rs.SecretServerTempleteName)).ForMember(secretServerRepositoryName => secretServerRepositoryName.SecretServerRepositoryName, secretServerRepositoryName_options => secretServerRepositoryName_options.MapFrom(rs => rs.SecretServerRepositoryName)).ForMember(isHybridSecret => isHybridSecret.IsHybridSecret, isHybridSecret_options => isHybridSecret_options.MapFrom(rs => rs.IsHybridSecret)).ForAllOtherMembers((System.Action<AutoMapper.IMemberConfigurationExpression<Dratanor.ConnectionManager.Common.Models.RecentSecret,Dratanor.ConnectionManager.Common.Models.RecentSecret, System.Object>>)(opt => opt.Ignore()));
        }
    }
}
#pragma warning restore CS1591
