/*
 * Plain data class holding an employee's numeric identifier and two name fields.
 */
using System;

public class Employee {
    public Int32 ID;
    public String FirstName;
    public String LastName;
}
