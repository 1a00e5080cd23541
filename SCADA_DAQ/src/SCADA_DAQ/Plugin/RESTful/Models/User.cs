/*
 * Plain data models: a User with an optional address, role and tag list, and a service description
 * with an owner and a customer list. Only User carries validation attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.RESTful.Models
{
    public class Address
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string PostCode { get; set; }
    }

    public class ServiceDetails
    {
        public string Name { get; set; }
        public int ServiceNumber { get; set; }
        public ServiceOwner Owner { get; set; }
        public IList<ServiceCustomer> Customers { get; set; }
    }

    public class ServiceOwner
    {
        public string CompanyName { get; set; }
        public string CompanyContactEmail { get; set; }
        public string CompanyPhoneNumber { get; set; }
    }

    public class ServiceCustomer
    {
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
    }

    public class User
    {
        /// <summary>
        /// Required rejects a missing or empty Name when model validation runs.
        /// </summary>
        [Required] public string Name { get; set; }

        /// <summary>
        /// Accepts 1 to 100 inclusive, so an unset Age of 0 fails validation.
        /// </summary>
        [Range(1, 100)] public int Age { get; set; }

        public DateTime DateOfBirth { get; set; }

        public Address Address { get; set; }

        /// <summary>
        /// Nullable, so a missing role stays distinct from the first member, User.
        /// </summary>
        public Role? Role { get; set; }

        public IList<string> Tags { get; set; }
    }

    public enum Role
    {
        User,
        Admin,
        God
    }
}
