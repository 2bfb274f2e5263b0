/*
 * ABP module for the web app: it enables multi-tenancy and registers services with the container.
 */
using Abp.AspNetCore;
using Abp.AutoMapper;
using Abp.Modules;
using Castle.MicroKernel.Registration;
using Saas.Dapper.Repositories;

namespace Mirero.Saas
{
    [DependsOn(typeof(AbpAspNetCoreModule), typeof(AbpAutoMapperModule))]
    public class SaasWebModule : AbpModule
    {
        public override void PreInitialize()
        {
            // Set in PreInitialize so the setting is in place before modules initialize.
            Configuration.MultiTenancy.IsEnabled = true;
        }

        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(SaasWebModule).Assembly);
            // Open generic registration: any IDapperRepository<T> resolves to a new
            // DapperRepository<T> on each resolution. The convention call above covers classes
            // marked with dependency interfaces.
            IocManager.IocContainer.Register(Component.For(typeof(IDapperRepository<>)).ImplementedBy(typeof(DapperRepository<>)).LifestyleTransient());
        }
    }
}
