/*
 * Record holding a display name, a birth date and a gender.
 */
using FortuneKit.Domain;

namespace SanmeigakuPro.Core.Domain;

public sealed record BirthProfile(
    string DisplayName,
    DateOnly BirthDate,
    Gender Gender);
