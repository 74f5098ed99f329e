/*
 * Root class through which each model type reports the text ids it uses.
 */
using System;
using System.Collections.Generic;

namespace DranoDor.DeviceMenu.Models
{
    public abstract class Base
    {

        public abstract List<Guid?> getTextIds(bool withDrescription);
    }
}
